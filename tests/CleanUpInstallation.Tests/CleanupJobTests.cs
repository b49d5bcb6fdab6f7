/*
 * Runs the built program end to end through Sandbox. Seed fills a fresh scratch registry and
 * working directory with remains of four product groups (ucc, current, edoc, gs) and with entries
 * of other programs. Each test then runs the program with options and console input and checks the
 * console output, the log file, and which keys, values and folders are left. The key arrays name
 * the paths Seed writes, by position, and AssertKeys checks them group by group. The assembly
 * attribute makes the tests run one at a time.
 */
using System.Diagnostics;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CleanUpInstallation.Tests;

/// <summary>
/// Each test runs the program as a user would, on a scratch registry seeded with remains of every
/// product group and with entries of other programs beside them.
/// </summary>
public class CleanupJobTests
{
    /// <summary>
    /// Key paths take Sandbox's form: the hive folder name, then the key path. Run and Devices
    /// carry no hive and are joined below a Users\&lt;sid&gt;\ prefix.
    /// </summary>
    const string Installer = @"LocalMachine\SOFTWARE\Microsoft\Windows\CurrentVersion\Installer";
    const string Uninstall = @"LocalMachine\SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
    const string Tapi = @"LocalMachine\SOFTWARE\Microsoft\Windows\CurrentVersion\Telephony\Providers";
    const string Run = @"Software\Microsoft\Windows\CurrentVersion\Run";
    const string Devices = @"Software\Microsoft\Windows NT\CurrentVersion\Devices";
    // Current app: UpgradeCode 18ba1d40-0697-44e4-9388-11afc931cf2c, found under HKCR, with product
    // {3A283541-60EB-4D80-9E09-0CD4CAA06013}.
    const string CurrentUpgradeCode = "04D1AB8179604E44398811FA9C13FCC2";
    const string CurrentProduct = "145382A3BE0608D4E990C04DAC0A0631";
    // Legacy client: UpgradeCode F10EA5E9-3F7C-4DEE-8F3E-AD31D45CF11E, found under HKLM only, with
    // product {0123ABCD-4567-89EF-0123-456789ABCDEF}.
    const string LegacyUpgradeCode = "9E5AE01FC7F3EED4F8E3DA134DC51FE1";
    const string LegacyProduct = "DCBA32107654FE981032547698BADCFE";

    /// <summary>
    /// Keys that -c ucc removes. Seed reads these arrays by index, so each array's order must match
    /// the Set calls that seed it.
    /// </summary>
    static readonly string[] LegacyKeys =
    {
        @"LocalMachine\SOFTWARE\CYTEREN\UC_CLIENT", @"ClassesRoot\callto",
        Installer + @"\UpgradeCodes\" + LegacyUpgradeCode, @"ClassesRoot\Installer\Products\" + LegacyProduct,
        Uninstall + @"\{0123ABCD-4567-89EF-0123-456789ABCDEF}", Uninstall + @"\CYTEREN Fax Setup",
    };
    /// <summary>
    /// Keys that -c current removes, including the same per-user key in two user hives.
    /// </summary>
    static readonly string[] CurrentKeys =
    {
        @"LocalMachine\SOFTWARE\CYTEREN\Updater", @"ClassesRoot\CLSID\{A0A0A0A0-0000-0000-0000-000000000001}",
        @"ClassesRoot\Installer\UpgradeCodes\" + CurrentUpgradeCode, @"ClassesRoot\Installer\Products\" + CurrentProduct,
        @"ClassesRoot\Installer\Features\" + CurrentProduct, Uninstall + @"\{3A283541-60EB-4D80-9E09-0CD4CAA06013}",
        Installer + @"\UserData\S-1-5-18\Components\0DC6872587D4FB1439A5DAB655CDB0E5",
        Installer + @"\UserData\S-1-5-18\Products\" + CurrentProduct,
        @"Users\S-1-5-21-1\Software\CYTEREN\WinApp", @"Users\S-1-5-21-2\Software\CYTEREN\WinApp",
    };
    /// <summary>
    /// Keys that -c edoc removes: one machine-wide and one in a user hive.
    /// </summary>
    static readonly string[] EdocKeys = { @"LocalMachine\SOFTWARE\MAYComputer", @"Users\S-1-5-21-2\Software\MAYComputer" };
    static readonly string[] GhostScriptKeys = { @"LocalMachine\SOFTWARE\Artifex\GPL Ghostscript" };
    /// <summary>
    /// Entries of other programs that sit beside the products' own; no run, not even -c all, may
    /// remove them.
    /// </summary>
    static readonly string[] OtherKeys =
    {
        Uninstall + @"\{B0B0B0B0-0000-0000-0000-000000000002}", @"ClassesRoot\tel",
        @"ClassesRoot\CLSID\{B0B0B0B0-0000-0000-0000-000000000003}", Installer + @"\UserData\S-1-5-18\Components\11111111111111111111111111111111",
    };
    /// <summary>
    /// Leftover folders, relative to the working directory the program runs in.
    /// </summary>
    static readonly string[] Folders = { Path.Combine("CYTEREN", "UC Client"), Path.Combine("CYTEREN", "WinApp"), "MAYComputer", @"gs\gs10.01.2" };

    /// <summary>
    /// Every key gets at least one value, since Sandbox creates a key's folder only when a value is
    /// written.
    /// </summary>
    static Sandbox Seed()
    {
        var box = new Sandbox();
        box.Set(LegacyKeys[0], "Version", "7.2");
        // The callto handler points into the legacy install folder, while the tel handler in
        // OtherKeys points to another program.
        box.Set(LegacyKeys[1] + @"\shell\open\command", "", "\"C:\\Program Files\\CYTEREN\\UC Client\\CyterenUcClient.exe\" %1");
        // An upgrade code key lists its product codes as value names with empty data.
        box.Set(LegacyKeys[2], LegacyProduct, "");
        box.Set(LegacyKeys[3], "ProductName", "CYTEREN UCC Client");
        box.Set(LegacyKeys[4], "DisplayName", "CYTEREN UCC Client");
        box.Set(LegacyKeys[5], "Publisher", "CYTEREN GmbH");
        box.Set(CurrentKeys[0], "Version", "1.0");
        // This LocalServer32 default points into the app's install folder, while the CLSID in
        // OtherKeys, which must stay, points to another program.
        box.Set(CurrentKeys[1] + @"\LocalServer32", "", @"C:\Program Files\CYTEREN\WinApp\CYTEREN App.exe");
        box.Set(CurrentKeys[2], CurrentProduct, "");
        box.Set(CurrentKeys[3], "ProductName", "CYTEREN App");
        box.Set(CurrentKeys[4], "Main", "");
        box.Set(CurrentKeys[5], "DisplayName", "CYTEREN App");
        // A component key maps a product code to the file it installed; the component in OtherKeys
        // names another product and another path.
        box.Set(CurrentKeys[6], CurrentProduct, @"C:\Program Files\CYTEREN\WinApp\CYTEREN App.exe");
        box.Set(CurrentKeys[7] + @"\InstallProperties", "DisplayName", "CYTEREN App");
        // The same key in two user hives, so the per-user cleanup has to visit each hive.
        box.Set(CurrentKeys[8], "Theme", "dark");
        box.Set(CurrentKeys[9], "Theme", "light");
        box.Set(EdocKeys[0] + @"\eDocPrintPro", "Version", "5.7.2");
        box.Set(EdocKeys[1] + @"\eDocPrintPro", "Output", "pdf");
        box.Set(GhostScriptKeys[0] + @"\10.01.2", "GS_DLL", "gsdll64.dll");
        box.Set(OtherKeys[0], "Publisher", "Other Corp");
        box.Set(OtherKeys[1] + @"\shell\open\command", "", "\"C:\\Program Files\\Other\\other.exe\" %1");
        box.Set(OtherKeys[2] + @"\LocalServer32", "", @"C:\Program Files\Other\other.exe");
        box.Set(OtherKeys[3], "22222222222222222222222222222222", @"C:\Program Files\Other\other.exe");
        // Run holds the legacy autostart value beside another program's value; only the first may
        // go.
        box.Set(@"Users\S-1-5-21-1\" + Run, "Cyteren", @"C:\Program Files\CYTEREN\UC Client\CyterenUcClient.exe");
        box.Set(@"Users\S-1-5-21-1\" + Run, "OtherApp", "other.exe");
        // A second user's printer list: the edoc printer value goes and the other printer stays.
        box.Set(@"Users\S-1-5-21-2\" + Devices, "eDocPrintPro", "winspool,Ne00:");
        box.Set(@"Users\S-1-5-21-2\" + Devices, "Office Printer", "winspool,Ne01:");
        // An int is stored as a DWORD; the count must match the three providers seeded below.
        box.Set(Tapi, "NumProviders", 3);
        // The middle file is the product's own provider. Provider i gets ID i + 1, so IDs 1, 2 and
        // 3 are seeded.
        var providers = new[] { "unimdm.tsp", "CYTEREN.tsp", "kmddsp.tsp" };
        for (var i = 0; i < providers.Length; i++)
        {
            box.Set(Tapi, "ProviderFileName" + i, providers[i]);
            box.Set(Tapi, "ProviderID" + i, i + 1);
        }
        // Each folder holds a file, so removal has to delete non-empty folders; Other must
        // survive.
        foreach (var folder in Folders.Append("Other"))
        {
            Directory.CreateDirectory(Path.Combine(box.Work, folder));
            File.WriteAllText(Path.Combine(box.Work, folder, "file.txt"), "x");
        }
        return box;
    }

    /// <summary>
    /// Flattens the groups and asserts that each key exists when present is true, or is gone when
    /// it is false, naming the offending key in the message.
    /// </summary>
    static void AssertKeys(Sandbox box, bool present, params string[][] keyGroups)
    {
        foreach (var key in keyGroups.SelectMany(k => k))
        {
            Assert.True(box.HasKey(key) == present, (present ? "missing: " : "left: ") + key);
        }
    }

    [Fact]
    public void DefaultRunReportsTheRemainsAndChangesNothing()
    {
        using var box = Seed();
        // Without -x the program only reports; the newline answers its prompt to press return.
        var result = box.Run("\n", "-c", "all");

        Assert.Contains("Just collecting installation relicts.", result.Out);
        Assert.Contains("Press return to continue", result.Out);
        // DEBUG lines stay off the console unless -v is given.
        Assert.DoesNotContain("|DEBUG|", result.Out);
        // Contains is case-sensitive, so these strings keep the casing the log prints: parts of
        // each path in lower case, and value names as written.
        Assert.Contains(@"Remove key HKEY_CLASSES_ROOT\installer\upgradecodes\" + CurrentUpgradeCode, result.Log);
        Assert.Contains(@"Remove key HKEY_LOCAL_MACHINE\SOFTWARE\CYTEREN\Updater", result.Log);
        Assert.Contains(@"Remove value HKEY_USERS\s-1-5-21-1\software\microsoft\windows\currentversion\run\Cyteren", result.Log);
        Assert.Contains("Delete CYTEREN.tsp", result.Log);
        Assert.Contains("Remove directory " + Path.Combine("CYTEREN", "WinApp"), result.Log);
        // Only a -x run logs Removed lines.
        Assert.DoesNotContain("Removed", result.Log);
        AssertKeys(box, true, LegacyKeys, CurrentKeys, EdocKeys, GhostScriptKeys, OtherKeys);
        // Get returns the value's text, so the DWORD reads back as "3".
        Assert.Equal("3", box.Get(Tapi, "NumProviders"));
        Assert.All(Folders, f => Assert.True(Directory.Exists(Path.Combine(box.Work, f))));
    }

    [Fact]
    public void ExecuteRemovesMsiAndMachineRemainsAndKeepsOtherPrograms()
    {
        using var box = Seed();
        // -x performs the removals, and -c all takes every product group.
        var result = box.Run("\n", "-x", "-c", "all");

        Assert.Contains("Perform cleanup! Operation cannot be undone!", result.Out);
        Assert.DoesNotContain("Just collecting", result.Out);
        AssertKeys(box, false, LegacyKeys, CurrentKeys, EdocKeys, GhostScriptKeys);
        AssertKeys(box, true, OtherKeys);
        // The shared vendor key above UC_CLIENT and Updater stays, even after both of those
        // subkeys are gone.
        Assert.True(box.HasKey(@"LocalMachine\SOFTWARE\CYTEREN"));
    }

    [Fact]
    public void ExecuteDropsCyterenTspFromTheTapiProvidersAndRenumbers()
    {
        using var box = Seed();
        // Only the ucc group is cleaned; its cleanup drops its provider from the TAPI list.
        box.Run("\n", "-x", "-c", "ucc");

        // Dropping index 1 of three: the count goes from 3 to 2, and the entry at index 2 moves to
        // index 1 and keeps its ID 3. Index 2 is left with no value.
        Assert.Equal("2", box.Get(Tapi, "NumProviders"));
        Assert.Equal("unimdm.tsp", box.Get(Tapi, "ProviderFileName0"));
        Assert.Equal("1", box.Get(Tapi, "ProviderID0"));
        Assert.Equal("kmddsp.tsp", box.Get(Tapi, "ProviderFileName1"));
        Assert.Equal("3", box.Get(Tapi, "ProviderID1"));
        Assert.Null(box.Get(Tapi, "ProviderFileName2"));
    }

    [Fact]
    public void ExecuteRemovesPerUserKeysAndValuesInEveryHive()
    {
        using var box = Seed();
        // Together these three groups own every seeded per-user key and value.
        box.Run("\n", "-x", "-c", "ucc,current,edoc");

        Assert.False(box.HasKey(@"Users\S-1-5-21-1\Software\CYTEREN\WinApp"));
        Assert.False(box.HasKey(@"Users\S-1-5-21-2\Software\CYTEREN\WinApp"));
        Assert.False(box.HasKey(@"Users\S-1-5-21-2\Software\MAYComputer"));
        Assert.Null(box.Get(@"Users\S-1-5-21-1\" + Run, "Cyteren"));
        // Values of other programs under the same keys stay.
        Assert.Equal("other.exe", box.Get(@"Users\S-1-5-21-1\" + Run, "OtherApp"));
        Assert.Null(box.Get(@"Users\S-1-5-21-2\" + Devices, "eDocPrintPro"));
        Assert.Equal("winspool,Ne01:", box.Get(@"Users\S-1-5-21-2\" + Devices, "Office Printer"));
    }

    [Fact]
    public void ExecuteRemovesLeftoverFolders()
    {
        using var box = Seed();
        var result = box.Run("\n", "-x", "-c", "all");

        // Every leftover folder goes with its file, while Other and its file stay.
        Assert.All(Folders, f => Assert.False(Directory.Exists(Path.Combine(box.Work, f)), f));
        Assert.True(File.Exists(Path.Combine(box.Work, "Other", "file.txt")));
        // Log lines of a -x run use the past tense.
        Assert.Contains("Removed directory MAYComputer", result.Log);
    }

    [Fact]
    public void ExecuteClosesARunningCyterenProcess()
    {
        using var box = new Sandbox();
        // Copies sleep into the sandbox root under a product process name and runs it for 120
        // seconds, long enough to outlast the run.
        var program = Path.Combine(box.Root, "CYTEREN");
        File.Copy("/bin/sleep", program);
        using var process = Process.Start(program, "120")!;
        try
        {
            // -x alone, with no -c, is enough to make the program close the process.
            var result = box.Run("\n", "-x");

            Assert.Contains("Close process", result.Log);
            Assert.True(process.WaitForExit(5000));
        }
        finally
        {
            // Kills the copy if the program left it running, so no process outlives a failed test.
            if (!process.HasExited)
            {
                process.Kill();
            }
        }
    }

    [Fact]
    public void ServicesAreStoppedOnlyWithExecuteAndUnregisteredOnesSkipped()
    {
        using var box = Seed();
        // The service stub looks for a key under Services and reads the run state from its Status
        // value.
        const string tapiSrv = @"LocalMachine\SYSTEM\CurrentControlSet\Services\TapiSrv";
        box.Set(tapiSrv, "Status", "Running");

        // A run without -x logs the stop but leaves the service running.
        var report = box.Run("\n");
        Assert.Contains("|INFO|CleanUpInstallation.ServiceUtils|Stop TapiSrv service", report.Log);
        Assert.Equal("Running", box.Get(tapiSrv, "Status"));

        var execute = box.Run("\n", "-x");
        Assert.Contains("Status TapiSrv: Stopped", execute.Log);
        Assert.Equal("Stopped", box.Get(tapiSrv, "Status"));
        // The other service has no key, so its lookup throws. The message is logged and the run
        // goes on, because the Updater key is still removed afterwards.
        Assert.Contains("Service SfTechGrp.TspRegistrySrv was not found", execute.Log);
        Assert.False(box.HasKey(CurrentKeys[0]));
    }

    [Fact]
    public void QuietWritesOnlyTheLogAndVerboseShowsDebugLines()
    {
        using var box = Seed();
        // With -q nothing reaches the console, while the log still gets the header, the removals
        // and the DEBUG lines.
        var quiet = box.Run(null, "-q", "-c", "all");

        Assert.Equal("", quiet.Out);
        Assert.Contains("CleanUp CYTEREN v8.1.1.17", quiet.Log);
        Assert.Contains(@"Remove key HKEY_LOCAL_MACHINE\Software\MAYComputer", quiet.Log);
        Assert.Contains("|DEBUG|", quiet.Log);

        // -v copies DEBUG lines to the console.
        var verbose = box.Run("\n", "-v");
        Assert.Contains("|DEBUG|CleanUpInstallation.ProcessUtils|Search for processes", verbose.Out);
    }

    [Fact]
    public void CleanTakesSeveralProductsAndIgnoresUnknownNames()
    {
        using var box = Seed();
        // Names form a comma list. bogus matches no group and is skipped, so only ucc and gs are
        // cleaned.
        box.Run("\n", "-x", "-c", "ucc,gs,bogus");

        AssertKeys(box, false, LegacyKeys, GhostScriptKeys);
        AssertKeys(box, true, CurrentKeys, EdocKeys, OtherKeys);
    }

    [Fact]
    public void AnUnknownOptionPrintsAnErrorAndCleansNothing()
    {
        using var box = Seed();
        // One unknown option stops the run before any cleanup, even though -x and -c all are
        // given.
        var result = box.Run("\n", "-x", "--bogus", "-c", "all");

        Assert.Contains("Option 'bogus' is unknown.", result.Err);
        AssertKeys(box, true, LegacyKeys, CurrentKeys, EdocKeys, GhostScriptKeys);
        Assert.All(Folders, f => Assert.True(Directory.Exists(Path.Combine(box.Work, f))));
    }

    [Fact]
    public void HelpIsHeadedWithTheProductVersionAndCopyright()
    {
        using var box = new Sandbox();

        Assert.StartsWith("CYTEREN 8.1.1.17\nCopyright CYTEREN GmbH\n", box.Run(null, "--help").Err);
        Assert.Equal("CYTEREN 8.1.1.17", box.Run(null, "--version").Err.Trim());
    }
}
