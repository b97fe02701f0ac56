/*
 * Runs the host with and without the Toolkit mod to check when a setting changed during play takes
 * effect, reading the Info log lines, webview scripts and exposure lines it prints.
 */
namespace Exposure.Tests;

public class LiveSettingsTests
{
    [Fact]
    public void With_the_Toolkit_a_setting_changed_in_the_game_applies_at_once()
    {
        // Vanilla applies mid-trip: 0.5 from the halved first second plus a full second gives 1.5
        // on the fourth exposure line.
        var output = new HostRun().Run(["Toolkit"], "explore 1002", "wait 1", "set Exposure.Preset Vanilla", "wait 1",
            "set Warnings.Thresholds 30", "set Trip.ShowSummary false", "set Meter.ShowCosts false", "wait 30", "leave", "wait 5");

        Assert.Contains("> set Exposure.Preset Vanilla\n[Info: Exposure] preset Vanilla: time /1, running on,", output);
        Assert.Equal("exposure 1.5 / 100", HostRun.Exposures(output)[3]);
        Assert.Contains("> set Warnings.Thresholds 30\n[Info: Exposure] warnings at 30%, notice on, sound on, pause off\n", output);
        Assert.Contains("> set Trip.ShowSummary false\n[Info: Exposure] trip summary notice off\n", output);
        Assert.Contains("> wait 30\n[webview] window.__slexposure&&window.__slexposure.set({\"numbers\":\"1 / 100\",\"full\":\"full in about 2 min\",\"costs\":null})", output);
        Assert.Contains("] exposure reached 30% of the bar (30", output);
        Assert.Contains("] trip summary: exposure time 32,", output);
        Assert.DoesNotContain("[notice Exposure/exposure.trip]", output);
    }

    [Fact]
    public void Without_the_Toolkit_a_changed_setting_is_saved_and_waits_for_the_next_start()
    {
        var host = new HostRun();
        // The same host folder runs twice, so the cfg written by the first run is read at the
        // second start. The first run still halves one second to 0.5; the second gives 1.
        var first = host.Run([], "set Exposure.Preset Vanilla", "explore 1002", "wait 1");
        var cfg = host.Read("BepInEx/config/" + HostRun.ExposureCfg + ".cfg");
        var next = host.Run([], "explore 1002", "wait 1");

        Assert.Equal(1, HostRun.Count(first, "] preset "));
        Assert.Equal("exposure 0.5 / 100", HostRun.Exposures(first)[^1]);
        Assert.Contains("\nPreset = Vanilla\n", cfg);
        Assert.Contains("] preset Vanilla: time /1,", next);
        Assert.Equal("exposure 1 / 100", HostRun.Exposures(next)[^1]);
    }
}
