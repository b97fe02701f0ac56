/*
 * Runs the mod once through HostRun and checks what it prints at start. That covers the start
 * line, a hook line for each of nine game methods, the default warning, trip-summary and preset
 * lines, and the cfg file it writes with five sections and 21 settings. The second test writes a
 * cfg before the run and checks that the edited values take effect, with a logged warning for an
 * entry it can't read.
 */
namespace Exposure.Tests;

public class StartTests
{
    [Fact]
    public void Start_hooks_the_game_and_writes_every_setting_to_the_cfg_file()
    {
        var host = new HostRun();
        var output = host.Run([]);

        Assert.Contains("[Info: Exposure] Exposure 0.3.1 started", output);
        foreach (var method in new[] { "ExploreManager.Update", "ExploreManager.AddExposure", "ExploreManager.Initialize",
                     "ExploreManager.OnExploreEnd", "ExploreManager.CalculateAndSaveReward", "AE_AddExploreByConfig.Run",
                     "ActionManager.TryExecuteFurnitureFuncReward", "RewardSetManager.ExecuteRewardSet", "BattleLogicWorld.OnDestroy" })
            Assert.Contains("hooked " + method + "\n", output);
        Assert.DoesNotContain("could not hook", output);
        Assert.Contains("warnings at 50, 75, 90%, notice on, sound on, pause off", output);
        Assert.Contains("trip summary notice on", output);
        Assert.Contains("preset Custom: time /2, running off, loot /2, search as loot", output);

        var cfg = host.Read("BepInEx/config/" + HostRun.ExposureCfg + ".cfg");
        // Only setting lines hold " = ", so this count is the number of settings written; adding
        // or removing one means changing 21.
        Assert.Equal(21, HostRun.Lines(cfg).Count(line => line.Contains(" = ")));
        foreach (var section in new[] { "[Exposure]", "[Danger]", "[Meter]", "[Warnings]", "[Trip]" })
            Assert.Contains(section, cfg);
        Assert.Contains("## On an expedition, exposure from time spent out rises", cfg);
        Assert.Contains("Exposure 0.3.1 started", host.Read("BepInEx/LogOutput.log"));
    }

    [Fact]
    public void Settings_edited_in_the_cfg_file_apply_at_the_next_start()
    {
        // Of the two Locations entries only 1002=1.5 reads, so one location counts and "x" is
        // named in a warning.
        var output = HostRun.Play("[Exposure]\nTimeSlowdown = 4\n[Danger]\nLocations = 1002=1.5, x\n");

        Assert.Contains("time /4,", output);
        Assert.Contains("1 location(s)", output);
        Assert.Contains("[Warning: Exposure] Danger Locations could not read x", output);
    }
}
