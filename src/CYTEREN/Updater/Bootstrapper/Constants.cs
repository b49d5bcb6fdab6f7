/*
 * Fixed names for the updater's setup: its upgrade code, product, service and executable names,
 * install folder parts and build output settings. CompanyDir and CompanyName hold the same values
 * as AppCompanyDir and CompanyName in the bootstrapper UI constants.
 */
namespace CYTEREN.Updater.Bootstrapper
{
    public static class Constants
    {
        public const string UpgradeCode = "d34c5a94-4261-4c33-a539-b6d5bc88a7df";
        public const string CompanyName = "CYTEREN GmbH";
        public const string SetupName = "CYTEREN_Updater";
        public const string Name = "CYTEREN.Updater";
        public const string DisplayName = "CYTEREN Updater";
        public const string ServiceName = "CYTEREN.Updater.Service";
        public const string ServiceDisplayName = "CYTEREN Updater Service";
        public const string ServiceFileName = "CYTEREN.Updater.Service.exe";
        public const string FileName = "CYTEREN.Updater.exe";
        
        public const string CompanyDir = "CYTEREN";
        public const string UpdaterDir = "Updater";
        
        public const string BuildDirectory = "build";
        public const string BuildFramework = "net8.0-windows";
    }
}
