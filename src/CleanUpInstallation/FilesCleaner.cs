/*
 * Deletes leftover files and folders from the system folders, Program Files and Common Program
 * Files, choosing groups by four independent product flags. RemoveApplicationFiles resolves the
 * base folders once. It hands single files to RemoveFromDirectory and whole trees to
 * RemoveDirectory. Both helpers skip absent targets and log each one they find. They delete only
 * when executeCleanUp is true, so false gives a dry run that lists what would go. A failure on one
 * target is logged and the remaining targets still run.
 */
namespace CleanUpInstallation
{
	public static class FilesCleaner
	{
		private static readonly NLog.Logger Logger = SfTechGrp.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass(null);

		/// <summary>
		/// On start of installation all files written by Advanced Installer are removed.
		/// During uninstallation only a few files remains, they will be removed here.
		/// </summary>
		internal static void RemoveApplicationFiles(bool executeCleanUp, bool cleanLegacy, bool cleanBlackjack, bool cleanEdocPrintPro, bool cleanGhostScript)
		{
			// GetFolderPath returns an empty string when a special folder is not present, which
			// RemoveFromDirectory checks for.
			var sys32 = Environment.GetFolderPath(Environment.SpecialFolder.System);
			var sysx86 = Environment.GetFolderPath(Environment.SpecialFolder.SystemX86);
			var progFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			var commonProgramFiles = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);

			// With all four flags false nothing is touched; any mix of the blocks below can run.
			if (cleanLegacy)
			{ 
				RemoveFromDirectory(sys32, "CYTEREN.tsp", executeCleanUp);
				RemoveFromDirectory(sys32, "NLog4UccApi.dll", executeCleanUp);

				RemoveFromDirectory(sysx86, "CYTEREN.tsp", executeCleanUp);
				RemoveFromDirectory(sysx86, "NLog4UccApi.dll", executeCleanUp);

				RemoveDirectory(Path.Combine(progFiles, "CYTEREN", "UC Client"), executeCleanUp);
				RemoveDirectory(Path.Combine(progFiles, "CYTEREN", "App"), executeCleanUp);
				RemoveDirectory(Path.Combine(progFiles, "CYTEREN", "Outlook Connector"), executeCleanUp);
				RemoveDirectory(Path.Combine(progFiles, "CYTEREN", "Fax"), executeCleanUp);
			}

			if (cleanBlackjack)
			{
				RemoveFromDirectory(sys32, "SfTechGrp.Tsp.tsp", executeCleanUp);
				RemoveFromDirectory(sysx86, "SfTechGrp.Tsp.tsp", executeCleanUp);

				RemoveDirectory(Path.Combine(progFiles, "CYTEREN", "App_EarlyAccess"), executeCleanUp);
				RemoveDirectory(Path.Combine(progFiles, "CYTEREN", "WinApp"), executeCleanUp);
				RemoveDirectory(Path.Combine(progFiles, "CYTEREN", "OutlookAddIn"), executeCleanUp);

				RemoveDirectory(Path.Combine(progFiles, "CYTEREN", "Updater"), executeCleanUp);

				RemoveDirectory(Path.Combine(commonProgramFiles, "SfTechGrp", "SfTechGrp.TspRegistrySrv"), executeCleanUp);
			}

			if (cleanEdocPrintPro)
			{
				RemoveDirectory(Path.Combine(commonProgramFiles, "MAYComputer"), executeCleanUp);
			}
			if (cleanGhostScript)
			{
				RemoveDirectory(Path.Combine(progFiles, "gs\\gs10.01.2"), executeCleanUp);		//code 949cc500-a082-4a80-be91-17f7ae015894
				RemoveDirectory(Path.Combine(progFiles, "gs\\gs10.01.1"), executeCleanUp);		//code 89ddb95d-b5d8-4f2d-9894-ceee7a08fcf9
				RemoveDirectory(Path.Combine(progFiles, "gs\\gs10.00.0"), executeCleanUp);		//code 39895158-8EC7-4A7D-915F-AE5F03132BED
				RemoveDirectory(Path.Combine(progFiles, "gs\\gs9.56.1"), executeCleanUp);		//code 639CF0A9-8CAE-414F-A99F-293BD95F08A3
			}
		}

		/// <summary>
		/// The empty-path check covers a special folder that resolved to nothing, where
		/// Path.Combine would otherwise yield a bare relative file name.
		/// </summary>
		private static void RemoveFromDirectory(string path, string filename, bool executeCleanUp)
		{
			if (string.IsNullOrEmpty(path))
			{
				return;
			}

			var filePath = Path.Combine(path, filename);
			if (!File.Exists(filePath))
			{
				return;
			}

			try
			{
				// Logged before the dry-run check, so the log lists each file found in both modes.
				Logger.Info("Remove file " + filePath);

				if (!executeCleanUp)
				{
					return;
				}

				File.Delete(filePath);
				Logger.Info("Removed file " + filePath);
			}
			catch (Exception ex)
			{
				// Only the message is logged, e.g. for a locked or access-denied file, and the
				// caller goes on to the next target.
				Logger.Error(ex.Message);
			}
		}

		/// <summary>
		/// Needs no empty check, since Directory.Exists is false for an empty path.
		/// </summary>
		private static void RemoveDirectory(string path, bool executeCleanUp)
		{
			if (!Directory.Exists(path))
			{
				return;
			}

			try
			{
				Logger.Info("Remove directory " + path);
				if (!executeCleanUp)
				{
					return;
				}

				// Removes all files and subfolders; if one item cannot be deleted the call throws,
				// possibly after part of the tree is already gone.
				Directory.Delete(path, true);
				Logger.Info("Removed directory " + path);
			}
			catch (Exception ex)
			{
				Logger.Error(ex.Message);
			}
		}
	}
}
