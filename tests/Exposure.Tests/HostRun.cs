using System.Diagnostics;
using System.Reflection;

namespace Exposure.Tests;

/// <summary>
/// Runs the built host in a folder of its own, a fresh process each time, with the mods named,
/// the cfg files written and the commands typed, and gives back what it printed.
/// </summary>
internal sealed class HostRun
{
    public const string ExposureCfg = "com.dev.survivallog.exposure";
    public const string TimeControlCfg = "com.dev.survivallog.timecontrol";
    public const string EmptyState = "{\"numbers\":null,\"full\":null,\"costs\":null}";

    private static readonly string HostDll = typeof(HostRun).Assembly
        .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "HostDll").Value!;

    public string Folder { get; } = Directory.CreateTempSubdirectory("exposure-host-").FullName;

    /// <summary>Plays the commands with Exposure alone, its cfg file holding the given lines.</summary>
    public static string Play(string cfg, params string[] commands) =>
        new HostRun().Config(ExposureCfg, cfg).Run([], commands);

    public HostRun Config(string guid, string text)
    {
        Directory.CreateDirectory(Path.Combine(Folder, "BepInEx", "config"));
        File.WriteAllText(Path.Combine(Folder, "BepInEx", "config", guid + ".cfg"), text);
        return this;
    }

    public string Read(string relativePath) => File.ReadAllText(Path.Combine(Folder, relativePath));

    public string Run(string[] mods, params string[] commands)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            WorkingDirectory = Folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.ArgumentList.Add(HostDll);
        foreach (var mod in mods) start.ArgumentList.Add(mod);

        using var process = Process.Start(start)!;
        var output = process.StandardOutput.ReadToEndAsync();
        var error = process.StandardError.ReadToEndAsync();
        process.StandardInput.Write(string.Join("\n", commands) + "\n");
        process.StandardInput.Close();
        if (!process.WaitForExit(60_000))
        {
            process.Kill(true);
            throw new TimeoutException("the host did not end");
        }

        Assert.True(process.ExitCode == 0, error.Result);
        return output.Result;
    }

    /// <summary>The exposure line printed after each command, in order.</summary>
    public static string[] Exposures(string output) =>
        Lines(output).Where(line => line.StartsWith("exposure ")).ToArray();

    public static string[] Lines(string output) => output.Split('\n').Select(line => line.TrimEnd('\r')).ToArray();

    public static int Count(string output, string text) =>
        Lines(output).Count(line => line.Contains(text, StringComparison.Ordinal));
}
