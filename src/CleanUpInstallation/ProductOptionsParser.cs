/*
 * Turns the comma-separated -c value into four independent flags, returned as (cleanLegacy,
 * cleanBlackjack, cleanEdocPrintPro, cleanGhostScript); "all" sets all four, and repeated tokens
 * change nothing.
 */
using System;
using Buildcnt;

namespace CleanUpInstallation
{
  public static class ProductOptionsParser
  {
		private static readonly NLog.Logger Logger = SfTechGrp.Utils.Utils.NLogConfigurator.GetLogger4CurrentClass(null);

		public static (bool, bool, bool, bool) ParseProductsToClean(string products) {

			bool cleanLegacy = false;
			bool cleanBlackjack = false;
			bool cleanEdocPrintPro = false;
			bool cleanGhostScript = false;

			// Tokens are matched exactly and case-sensitively, without trimming: "current,gs"
			// gives (false, true, false, true), while "current, gs" silently drops " gs". Unknown
			// tokens and an empty string set nothing.
			var productsToClean = products.Split(',');
			foreach (var product in productsToClean) 
			{
				switch (product)
				{
					case "all":
						Logger.Info("Handle all versions <=7.x and 8.0.0.x - " + SBuildCnt.ASSEMBLY_VERSION + ", eDocPrintPro and GhostScript");
						cleanLegacy = true;
						cleanBlackjack = true;
						cleanEdocPrintPro = true;
						cleanGhostScript = true;
						break;
					case "ucc":
						Logger.Info("Handle versions <=7.x");
						cleanLegacy = true;
						break;
					case "current":
						Logger.Info("Handle versions 8.0.0.x - " + SBuildCnt.ASSEMBLY_VERSION);
						cleanBlackjack = true;
						break;
					case "edoc":
						Logger.Info("Handle eDocPrintPro");
						cleanEdocPrintPro = true;
						break;
					case "gs":
						Logger.Info("Handle GhostScript");
						cleanGhostScript = true;
						break;
				}
			}

			return (cleanLegacy, cleanBlackjack, cleanEdocPrintPro, cleanGhostScript);
		}
	}
}
