using System.Diagnostics;
using System.Xml.Linq;

namespace CleanUpInstallation.Tests;

/// <summary>
/// A scratch registry store, working directory and log folder for one run of the program under
/// Mono. Keys are written and read as Mono stores them: a folder per key, named in lower case
/// below the hive's folder (LocalMachine, ClassesRoot, Users), with the values in values.xml.
/// </summary>
sealed class Sandbox : IDisposable
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "cleanup-test-" + Guid.NewGuid().ToString("N"));
    public string Work => Path.Combine(Root, "work");
    string Store => Path.Combine(Root, "registry");
    string Data => Path.Combine(Root, "data");

    public Sandbox()
    {
        Directory.CreateDirectory(Work);
        Directory.CreateDirectory(Path.Combine(Root, "home"));
    }

    public void Dispose() => Directory.Delete(Root, true);

    /// <summary>Runs CleanUpInstallation.exe under Mono; input is typed at the console.</summary>
    public (string Out, string Err, string Log) Run(string? input, params string[] args)
    {
        // CodeBase, as xunit runs a shadow copy of the program without its libraries.
        var exe = new Uri(typeof(MsiCleaner).Assembly.CodeBase).LocalPath;
        var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
        {
            UseShellExecute = false,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            WorkingDirectory = Work,
        };
        info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Store;
        info.EnvironmentVariables["XDG_DATA_HOME"] = Data;
        info.EnvironmentVariables["HOME"] = Path.Combine(Root, "home");
        using var process = Process.Start(info)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        try
        {
            // The program may end before it reads, as on a parse error.
            process.StandardInput.Write(input ?? "");
            process.StandardInput.Flush();
        }
        catch (IOException)
        {
        }
        Assert.True(process.WaitForExit(60000), "the program did not end");
        var log = Path.Combine(Data, "CYTEREN GmbH", "CleanUpCyterenApp", "CleanUpCyterenApp.log");
        return (output.Result, error.Result, File.Exists(log) ? File.ReadAllText(log) : "");
    }

    string KeyFolder(string key)
    {
        var parts = key.Split('\\');
        return Path.Combine(new[] { Store, parts[0] }.Concat(parts.Skip(1).Select(p => p.ToLowerInvariant())).ToArray());
    }

    public bool HasKey(string key) => Directory.Exists(KeyFolder(key));

    /// <summary>Sets a string value, or a DWORD for an int.</summary>
    public void Set(string key, string name, object value)
    {
        var values = Values(key) ?? new XElement("values");
        values.Elements().Where(v => (string)v.Attribute("name") == name).Remove();
        values.Add(new XElement("value", new XAttribute("name", name), new XAttribute("type", value is int ? "int" : "string"), value));
        Directory.CreateDirectory(KeyFolder(key));
        File.WriteAllText(Path.Combine(KeyFolder(key), "values.xml"), values.ToString());
    }

    public string? Get(string key, string name) =>
        (string?)Values(key)?.Elements().FirstOrDefault(v => (string)v.Attribute("name") == name);

    XElement? Values(string key)
    {
        var file = Path.Combine(KeyFolder(key), "values.xml");
        return File.Exists(file) ? XElement.Load(file) : null;
    }
}
