/*
 * Fixed strings for the bundle installer: upgrade codes, display titles, folder names, the app
 * executable name, the file and display names of the bundled prerequisite installers, required
 * versions and build output settings. Every member is a const, so its value is copied into each
 * assembly that reads it at compile time, and a change only takes effect once those assemblies are
 * rebuilt.
 */
namespace CYTEREN.Bootstrapper.UI
{
    public static class Constants
    {
        // Bundle and apps installers
        public const string UpgradeCodeBundle = "d66af14b-ba4c-4161-8e0c-66ef2ce2c999";
        /// <summary>
        /// Upgrade codes in this group are bare GUID strings without braces, and each of the four
        /// is distinct.
        /// </summary>
        public const string UpgradeCodeApp = "18ba1d40-0697-44e4-9388-11afc931cf2c";
        public const string UpgradeCodeFaxPrinter = "bf07f77c-76e9-4131-8cf1-d988888a5998";
        public const string UpgradeCodeOutlookAddIn = "3bd736d3-208c-4353-92d9-c3dbaf7fb352";

        // Titles
        public const string TitleApp = "CYTEREN App";
        public const string TitleFaxPrinter = "CYTEREN App Fax Printer";
        public const string TitleOutlookAddIn = "CYTEREN App Outlook Add-In";
        public const string TitleTapi = "TAPI Integration";
        public const string TitleUpdater = "CYTEREN Updater";

        // Folders
        public const string CompanyName = "CYTEREN GmbH";
        
        public const string AppCompanyDir = "CYTEREN";
        public const string AppDir = "WinApp";
        
        public const string FaxPrinterCompanyDir = "MAYComputer";
        public const string FaxPrinterDir = "eDocPrintPro";
        public const string FaxPrinterPluginsDir = "Plugins";
        
        public const string OutlookAddInDir = "OutlookAddIn";

        public const string AppExe = "CYTEREN App.exe";
        
        // 3rd party installers
        public const string DotNetRuntimePackageName = "windowsdesktop-runtime-8.0.1-win-x64.exe";
        /// <summary>
        /// Each package file name is paired with a display name, and the version in the file name
        /// is repeated in the display name, so the two must be changed together.
        /// </summary>
        public const string DotNetRuntimeDisplayName = "Microsoft Windows Desktop Runtime - 8.0.1 (x64)";

        public const string AspDotNetRuntimePackageName = "aspnetcore-runtime-8.0.1-win-x64.exe";
        public const string AspDotNetRuntimeDisplayName = "Microsoft ASP.NET Core - 8.0.1 (x64)";

        public const string WebView2RuntimePackageName = "MicrosoftEdgeWebView2RuntimeInstallerX64.exe";
        public const string WebView2RuntimeDisplayName = "Microsoft Edge WebView2 Runtime";

        public const string GhostScriptPackageName = "gs10.01.2x64.msi"; // depending on architecture Ghostscript is either 32 or 64 bit
        public const string GhostScriptDisplayName = "Ghostscript 10.01.2 for Windows (64 bit) AGPL Release";

        public const string DocPrintProPackageName = "eDocPrintPro_x64_v5.7.2.0.exe";
        public const string DocPrintProDisplayName = "eDocPrintPro v5.7.2 free";

        public const string TapiPackageName = "SfTechGrp.Tsp_v1.0.38.msi";
        public const string TapiPackageDisplayName = "TAPI Integration v1.0.38";
        
        public const string UpdaterPackageName = "CYTEREN.Updater_v1.0.0_x64.msi";
        public const string UpdaterPackageDisplayName = "CYTEREN Updater v1.0.0";

        /// <summary>
        /// Matches the version in GhostScriptPackageName and GhostScriptDisplayName;
        /// RequiredDocPrintProVersion likewise matches the first three parts of its package
        /// version, 5.7.2.0.
        /// </summary>
        public const string RequiredGhostScriptVersion = "10.01.2";
        public const string RequiredDocPrintProVersion = "5.7.2";

        public const string BuildDirectory = "build";
        /// <summary>
        /// Targets a Windows SDK version, unlike the updater's BuildFramework, which is plain
        /// net8.0-windows.
        /// </summary>
        public const string BuildFramework = "net8.0-windows10.0.19041.0";
    }
}
