/*
 * Removes Windows Installer registration for chosen products, found by UpgradeCode, using the
 * 64-bit registry view. The public RemoveMsiRegistryKeys maps each product flag to one or more
 * upgrade codes. The private overload packs a code into registry form and reads the product codes
 * listed under its UpgradeCodes key. For each product it clears the Features, Products and
 * UserData entries and both Uninstall entries, then deletes the UpgradeCodes key itself. Each
 * deletion is logged, runs only when executeCleanUp is true, and has its own try, so one failure
 * does not stop the rest.
 */
using Microsoft.Win32;

namespace CleanUpInstallation
{
	public static class MsiCleaner
	{
		private static readonly NLog.Logger Logger = SfTechGrp.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass(null);

		// UpgradeCode UCC 7.x (Legacy Client) and earlier
		private const string UpgradeCodeLegacyClient = "F10EA5E9-3F7C-4DEE-8F3E-AD31D45CF11E";

		// UpgradeCode SfTechGrp.TspProvider >=8.x (and newer Client)
		private const string UpgradeCodeSfTechGrpTsp = "FBDBF2DE-2C79-4C82-BCC9-43C8AC1AE9E1";

		/// <summary>
		/// Group lengths for packing: the first three GUID groups are reversed whole, the last 16
		/// hex digits pairwise. Example: 12345678-ABCD-EF01-2345-6789ABCDEF01 becomes
		/// 87654321DCBA10FE32547698BADCFE10.
		/// </summary>
		private static readonly int[] GuidRegistryFormatPattern = new[] { 8, 4, 4, 2, 2, 2, 2, 2, 2, 2, 2 };
		private const string UpgradeCodeRegistryKey = "Installer\\UpgradeCodes";
		private const string FeaturesRegistryKey = "Installer\\Features";
		private const string ProductsRegistryKey = "Installer\\Products";

		/// <summary>
		/// Codes are processed one after another; a code with nothing registered only logs a debug
		/// line and returns.
		/// </summary>
		public static void RemoveMsiRegistryKeys(bool executeCleanUp, bool cleanLegacy, bool cleanBlackjack, bool cleanEdocPrintPro, bool cleanGhostScript)
		{


			if (cleanLegacy)
			{
				RemoveMsiRegistryKeys(UpgradeCodeLegacyClient, executeCleanUp);
			}

			if (cleanBlackjack)
			{
				RemoveMsiRegistryKeys(CYTEREN.Bootstrapper.UI.Constants.UpgradeCodeApp, executeCleanUp);  //CYTEREN UC Client UpgradeCode (Blackjack / 8.0.0.57 – 8.0.1.170) 
				RemoveMsiRegistryKeys(CYTEREN.Bootstrapper.UI.Constants.UpgradeCodeFaxPrinter, executeCleanUp);  //SfTechGrp.TspProvider UpgradeCode - Blackjack Version update
				RemoveMsiRegistryKeys(CYTEREN.Bootstrapper.UI.Constants.UpgradeCodeOutlookAddIn, executeCleanUp);  //SfTechGrp.TspProvider UpgradeCode - EarlyAccess Packages after
				
				RemoveMsiRegistryKeys(CYTEREN.Bootstrapper.UI.Constants.UpgradeCodeBundle, executeCleanUp);  //CYTEREN UC Client UpgradeCode (Blackjack earlier release, 8.0.0.23 and maybe 8.0.0.34)
				RemoveMsiRegistryKeys(CYTEREN.Updater.Bootstrapper.Constants.UpgradeCode, executeCleanUp);  //SfTechGrp.TspProvider UpgradeCode - EarlyAccess Paket 20230615 to Blackjack Version update

				//Since 8.x.x.x both apps CYTEREN and SfTechGrp.Tsp use the same UpgradeCode. Only the AI package contains the file with the target version as name.
				RemoveMsiRegistryKeys(UpgradeCodeSfTechGrpTsp, executeCleanUp);
			}

			if (cleanEdocPrintPro)
			{
				RemoveMsiRegistryKeys("A436CC1C-3ECD-41ED-8804-C9C08F7E4E7B", executeCleanUp);  //EdocPrintPro GmbH eDOCprintPRO UpgradeCode
			}

			if (cleanGhostScript)
			{
				RemoveMsiRegistryKeys("6FFD5C13-230B-4EC6-A8AF-3826789874B1", executeCleanUp);	//code 949cc500-a082-4a80-be91-17f7ae015894
				RemoveMsiRegistryKeys("9E14868B-DACE-4441-9BE0-48B5AB276217", executeCleanUp);	//code 89ddb95d-b5d8-4f2d-9894-ceee7a08fcf9
				RemoveMsiRegistryKeys("E68AD46A-20A6-4F9E-A3EA-75BB4BF2D338", executeCleanUp);	//code 39895158-8ec7-4a7d-915f-ae5f03132bed
				RemoveMsiRegistryKeys("639CF0A9-8CAE-414F-A99F-293BD95F08A3", executeCleanUp);	//code 639cf0a9-8cae-414f-a99f-293bd95f08a3
			}
		}


		/// <summary>
		/// Product codes are read from the UpgradeCodes key first and the key itself is deleted
		/// last, because once it is gone nothing is left to find the products by.
		/// </summary>
		private static void RemoveMsiRegistryKeys(string upgradeCode, bool executeCleanUp)
		{
			var guidToRemove = new Guid(upgradeCode);
			var upgradeCodeRegistryString = ConvertToRegistryFormat(guidToRemove).ToUpper();

			try
			{
				using var localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				using var classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);
				// The classes-root copy is tried first and the LocalMachine copy only if that is
				// missing; both copies are deleted further down.
				using var classesRootUpgradeCodeKey = classesRoot.OpenSubKey(UpgradeCodeRegistryKey, true);
				var upgradeCodeKey = classesRootUpgradeCodeKey?.OpenSubKey(upgradeCodeRegistryString, true);
				if (upgradeCodeKey == null)
				{
					using var localMachineUpgradeCodeKey = localMachine64.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UpgradeCodes", true);
					upgradeCodeKey = localMachineUpgradeCodeKey?.OpenSubKey(upgradeCodeRegistryString, true);
					if (upgradeCodeKey == null)
					{
						Logger.Debug($"Upgrade code {guidToRemove} / {upgradeCodeRegistryString} not found.");
						return;
					}
				}
				// Takes ownership of whichever key was found, so it is disposed at the end of the
				// method.
				using var openUpgradeCodeKey = upgradeCodeKey;

				// Each value name is a packed product code; the values themselves are not read.
				foreach (var registryProductCode in upgradeCodeKey.GetValueNames())
				{
					// Converted back to hyphenated form, e.g. 87654321DCBA10FE32547698BADCFE10 to
					// 12345678-ABCD-EF01-2345-6789ABCDEF01, because Uninstall keys are named by
					// the code in braces.
					var installedProductCode = ConvertFromRegistryFormat(registryProductCode);
					Logger.Debug("Installed product code " + installedProductCode + " / " + registryProductCode);

					RemoveMsiRemainsFromRegistryProductCode(registryProductCode, executeCleanUp);
					try
					{
						// DeleteSubKey throws when the key is absent, so a product listed in only
						// one of the two Uninstall locations ends up in the empty catch for the
						// other.
						using var uninstallKey = localMachine64.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Uninstall", true);
						var subKeyToRemove = "{" + installedProductCode + "}";
						Logger.Info($"Remove key {uninstallKey}\\{subKeyToRemove}");
						if (executeCleanUp)
						{
							uninstallKey?.DeleteSubKey(subKeyToRemove);
							Logger.Info($"Removed key {uninstallKey}\\{subKeyToRemove}");
						}
					}
					catch (Exception) { }

					try
					{
						// The WOW6432Node path holds 32-bit entries and is opened by explicit path
						// inside the 64-bit view.
						using var uninstallKey = localMachine64.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall", true);
						var subKeyToRemove = "{" + installedProductCode + "}";
						Logger.Info($"Remove key {uninstallKey}\\{subKeyToRemove}");
						if (executeCleanUp)
						{
							uninstallKey?.DeleteSubKey(subKeyToRemove);
							Logger.Info($"Removed key {uninstallKey}\\{subKeyToRemove}");
						}
					}
					catch (Exception) { }
				}

				try
				{
					// If the classes-root UpgradeCodes key does not exist, the null-conditional
					// call deletes nothing.
					Logger.Info($"Remove key {classesRootUpgradeCodeKey}\\{upgradeCodeRegistryString}");
					if (executeCleanUp)
					{
						classesRootUpgradeCodeKey?.DeleteSubKey(upgradeCodeRegistryString);
						Logger.Info($"Removed key {classesRootUpgradeCodeKey}\\{upgradeCodeRegistryString}");
					}
				}
				catch (Exception) { }

				try
				{
					using var localMachineUpgradeCodeKey = localMachine64.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UpgradeCodes", true);
					Logger.Info($"Remove key {localMachineUpgradeCodeKey}\\{upgradeCodeRegistryString}");
					if (executeCleanUp)
					{
						localMachineUpgradeCodeKey?.DeleteSubKey(upgradeCodeRegistryString);
						Logger.Info($"Removed key {localMachineUpgradeCodeKey}\\{upgradeCodeRegistryString}");
					}
				}
				catch (Exception) { }
			}
			catch (Exception e) { Logger.Error(e.Message); }
		}

		//Registry key structure
		//properties of single components like "HKEY_CLASSES_ROOT\Installer\Features\18BA1D40069744E493881AFC93FC2C91\568b0815afe88054aba81d88dddcd05e" -> sub key = product key
		//properties of products "HKEY_CLASSES_ROOT\Installer\Products\
		//standard uninstaller "SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall\{3A283541-60EB-4D80-9E09-0CD4CAA06013}"
		//installation "SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UserData\S-1-5-18\Components\0DC6872587D4FB1439A5DAB655CDB0E5\bb580d5a549539b4c8d240eedb84ec6c"
		//additional keys see https://learn.microsoft.com/de-de/windows/win32/msi/uninstalling-applications
		private static void RemoveMsiRemainsFromRegistryProductCode(string registryProductCode, bool executeCleanUp)
		{
			// Clears entries named by the packed product code in Features, Products and, for every
			// user SID under UserData, its Components and Products keys. Each place has its own
			// try, so a missing key or denied access in one does not skip the others.
			using var classesRoot = RegistryKey.OpenBaseKey(RegistryHive.ClassesRoot, RegistryView.Registry64);
			try
			{
				using var featuresKey = classesRoot.OpenSubKey(FeaturesRegistryKey, true);
				Logger.Info($"Remove key {featuresKey}\\{registryProductCode}");
				if (executeCleanUp)
				{
					featuresKey?.DeleteSubKey(registryProductCode);  //standard would be DeleteSubKeyTree()
					Logger.Info($"Removed key {featuresKey}\\{registryProductCode}");
				}
			}
			catch (Exception) { }

			try
			{
				using var productsKey = classesRoot.OpenSubKey(ProductsRegistryKey, true);
				Logger.Info($"Remove key {productsKey}\\{registryProductCode}");
				if (executeCleanUp)
				{
					productsKey?.DeleteSubKeyTree(registryProductCode);
					Logger.Info($"Removed key {productsKey}\\{registryProductCode}");
				}
			}
			catch (Exception) { }

			try
			{
				using var localMachine64 = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
				using var installerUserDataKey = localMachine64.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Installer\\UserData");
				if (installerUserDataKey == null)
				{
					// Installer key not found, skip
					return;
				}
				// Each subkey is a user SID, such as S-1-5-18; Components and Products are checked
				// under every one.
				var installerUserDataSubKeys = installerUserDataKey.GetSubKeyNames();
				foreach (var userSid in installerUserDataSubKeys)
				{
					var componentsSubkey = userSid + "\\Components";
					try
					{
						using var userDataComponentsKey = installerUserDataKey.OpenSubKey(componentsSubkey, true);
						if (userDataComponentsKey != null)
						{
							var componentsSubKeys = userDataComponentsKey.GetSubKeyNames();
							// Matches are collected first and deleted in a second pass, after
							// every component has been checked and its handle closed.
							var removeKeys = new List<string>();
							foreach (var subKey in componentsSubKeys)
							{
								using var componentKey = userDataComponentsKey.OpenSubKey(subKey);
								// A component lists its products as value names; a value named by
								// this packed product code marks the whole component for deletion,
								// including any values of other products in it.
								var subKeyValue = componentKey?.GetValue(registryProductCode);
								if (subKeyValue != null)
								{
									removeKeys.Add(subKey);

								}
							}
							foreach (var removeKey in removeKeys)
							{
								try
								{
									Logger.Info($"Remove key {userDataComponentsKey}\\{removeKey}");
									if (executeCleanUp)
									{
										userDataComponentsKey.DeleteSubKeyTree(removeKey);
										Logger.Info($"Removed key {userDataComponentsKey}\\{removeKey}");
									}
								}
								catch (Exception) { }
							}
						}
					}
					catch (Exception) { }
					try
					{
						var productsSubkey = userSid + "\\Products";
						using var userDataProductsKey = installerUserDataKey.OpenSubKey(productsSubkey, true);
						if (userDataProductsKey != null)
						{
							try
							{
								Logger.Info($"Remove key {userDataProductsKey}\\{registryProductCode}");
								if (executeCleanUp)
								{
									// Throws when the product key is absent under this SID, which
									// the inner catch absorbs.
									userDataProductsKey.DeleteSubKeyTree(registryProductCode);
									Logger.Info($"Removed key {userDataProductsKey}\\{registryProductCode}");
								}
							}
							catch (Exception) { }
						}
					}
					catch (Exception) { }
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Returns the packed 32-character uppercase form, without hyphens, used in Windows
		/// Installer registry key names.
		/// </summary>
		public static string ConvertToRegistryFormat(Guid guid)
		{
			return Reverse(guid.ToString().ToUpper(), GuidRegistryFormatPattern);
		}

		public static string ConvertFromRegistryFormat(string packedGuid)
		{
			// A name that is not exactly 32 characters yields an empty string, as does a
			// 32-character name with non-hex characters, via the caught parse error.
			if (string.IsNullOrEmpty(packedGuid) || packedGuid.Length != 32)
			{
				return string.Empty;
			}

			try
			{
				// Reverse is its own inverse with the same pattern, and Guid.Parse accepts 32
				// digits without hyphens.
				var converted = Guid.Parse(Reverse(packedGuid, GuidRegistryFormatPattern));
				return converted.ToString().ToUpper();
			}
			catch (Exception)
			{
			}
			return string.Empty;
		}

		/// <summary>
		/// Strips hyphens, then reverses consecutive slices of the given lengths; the lengths sum
		/// to 32 for a GUID, and a shorter input makes Substring throw.
		/// </summary>
		private static string Reverse(string value, params int[] pattern)
		{
			var valueWithoutHyphen = value.Replace("-", "");

			var valueBuilder = new System.Text.StringBuilder();
			var position = 0;
			foreach (var count in pattern)
			{
				valueBuilder.Append(valueWithoutHyphen.Substring(position, count).Reverse().ToArray());
				position += count;
			}
			return valueBuilder.ToString();
		}
	}
}
