/*
 * Checks Exposure's rules in two ways. Whole host runs are read through the exposure line printed
 * after each command, starting from a cfg text and a command list. Direct calls go into
 * Exposure.Core's settings, presets, danger rules, source lookup, gain split and trip tracker.
 * Each figure below follows from the game's amounts scaled by the configured slowdowns.
 */
using Exposure.Core;

namespace Exposure.Tests;

public class ExpeditionTests
{
    [Fact]
    public void An_expedition_halves_time_leaves_running_out_and_halves_a_search()
    {
        // With default settings, ten seconds walking gives 5 and ten more seconds running also
        // gives 5. Search 1104 gives 5, where the game's own search gives 10.
        var output = HostRun.Play("", "explore 1002", "wait 10", "wait 10 run", "search 1104");

        Assert.Equal(["exposure 0 / 100", "exposure 5 / 100", "exposure 10 / 100", "exposure 15 / 100"],
            HostRun.Exposures(output));
    }

    [Fact]
    public void SearchSlowdown_shrinks_searches_only_and_carries_the_remainder()
    {
        var output = HostRun.Play("[Exposure]\nSearchSlowdown = 4\n",
            "explore 1002", "search 1104", "search 1104", "open 2");

        // 10 / 4 gives 2 and carries 0.5, so the next gives 3; the break-in's 20 keeps the loot /2.
        Assert.Equal(["exposure 0 / 100", "exposure 2 / 100", "exposure 5 / 100", "exposure 15 / 100"],
            HostRun.Exposures(output));
    }

    [Fact]
    public void Vanilla_keeps_the_games_figures_and_Hardcore_adds_a_third()
    {
        // Vanilla leaves the game's figures alone: ten seconds running gives 20 and the search its
        // full 10. Hardcore turns 3 s into 4 and the search's 10 into 13, each about a third more.
        var vanilla = HostRun.Play("[Exposure]\nPreset = Vanilla\n", "explore 1002", "wait 10 run", "search 1104");
        var hardcore = HostRun.Play("[Exposure]\nPreset = Hardcore\n", "explore 1002", "wait 3", "search 1104");

        Assert.Equal(["exposure 0 / 100", "exposure 20 / 100", "exposure 30 / 100"], HostRun.Exposures(vanilla));
        Assert.Equal(["exposure 0 / 100", "exposure 4 / 100", "exposure 17 / 100"], HostRun.Exposures(hardcore));
    }

    [Fact]
    public void Danger_divides_the_slowdowns_on_its_day_and_location_down_to_the_floor()
    {
        // StartMultiplier 4 on day 1 divides the default halving by 4, and the floor stops it at
        // 1. So ten seconds gives the game's 10 and the search its full 10. The first exposure
        // line is printed before any expedition exists.
        var day = HostRun.Play("[Danger]\nStartMultiplier = 4\n", "day 1", "explore 1002", "wait 10", "search 1104");
        // Danger 2 at location 1002 cancels the halving there only. At 1001, ten seconds gives 5,
        // and after leave the line still shows that ended expedition's 5. At 1002, the wait and
        // the search then give 10 each.
        var place = HostRun.Play("[Danger]\nLocations = 1002=2\n",
            "explore 1001", "wait 10", "leave", "explore 1002", "wait 10", "search 1104");

        Assert.Equal(["exposure none: no expedition yet", "exposure 0 / 100", "exposure 10 / 100", "exposure 20 / 100"],
            HostRun.Exposures(day));
        Assert.Equal(["exposure 0 / 100", "exposure 5 / 100", "exposure 5 / 100", "exposure 0 / 100",
            "exposure 10 / 100", "exposure 20 / 100"], HostRun.Exposures(place));
    }

    [Fact]
    public void Leaving_and_quitting_each_end_the_trip_once()
    {
        // Each trip must clear the meter and print one trip summary, however many leave or quit
        // commands follow. The 0.5 comes from one halved second.
        var output = HostRun.Play("", "explore 1002", "wait 1", "leave", "quit", "home", "wait 5",
            "explore 1002", "wait 1", "quit", "quit", "home", "wait 5");

        Assert.Equal(2, HostRun.Count(output, HostRun.EmptyState));
        Assert.Equal(2, HostRun.Count(output, "trip summary: exposure time 0.5,"));
    }

    [Fact]
    public void One_offs_are_divided_by_their_own_slowdown_with_danger_down_to_the_floor()
    {
        // 13 / 5 is 2.6; with 0.5 carried in that makes 3.1, so 3 is given and 0.1 carried. A
        // door's 13 comes out at 4. A negative amount passes through unchanged, with its carry
        // untouched.
        var settings = new ExposureSettings(2, false, 3) { SearchSlowdown = 5, Danger = new DangerRules(2, 2, 1, new Dictionary<int, double>()) };

        var (search, carried) = settings.OneOff(ExposureSource.Search, 13, 0.5, 1);
        Assert.Equal((3, 0.1), (search, Math.Round(carried, 9)));
        Assert.Equal(4, settings.OneOff(ExposureSource.Door, 13, 0, 1).Value);
        // Danger 4 would bring loot /3 under 1: the floor holds it at the game's amount.
        Assert.Equal((13, 0.0), settings.OneOff(ExposureSource.Drop, 13, 0, 4));
        Assert.Equal((-2, 0.5), settings.OneOff(ExposureSource.Search, -2, 0.5, 1));
        // RunRate gives nothing while running is not exposed. Once running is exposed and
        // faster-than-game is allowed, the second call's 2 comes back whole.
        Assert.Equal(0f, settings.RunRate(1, 1));
        Assert.Equal(2f, (settings with { IsRunningExposed = true, IsFasterThanGameAllowed = true }).RunRate(1, 2));
    }

    [Fact]
    public void Presets_resolve_by_name_and_only_Custom_reads_the_choices()
    {
        // Hardcore is found despite its case and trailing space, and it ignores every choice, its
        // danger included. The location entries that fail to parse are reported whatever the
        // preset.
        var choices = new ExposureChoices("hardCORE ", 50, false, 7, 0, 3, -1, double.NaN, false, 20, 0.01, 0, "1002=2; 1005:50, x, 1=2=3");

        var hardcore = ExposurePresets.Resolve(choices);
        // An unknown preset name falls back to Custom, which clamps its choices: time 500 to 100,
        // pickup 0.5 to 1, danger start 20 to 10, end 0.01 to 0.1, ramp 0 to 1 day, and location
        // 1005's 50 to 10. Both ';' and ',' separate entries, and ':' works like '='.
        var custom = ExposurePresets.Resolve(choices with { Preset = "nonsense", TimeSlowdown = 500, PickupSlowdown = 0.5 });

        Assert.Equal(ExposurePreset.Hardcore, hardcore.Preset);
        Assert.Same(DangerRules.None, hardcore.Settings.Danger);
        Assert.Equal(["x", "1=2=3"], hardcore.IgnoredLocations);
        Assert.Equal(ExposurePreset.Custom, custom.Preset);
        Assert.Equal(100, custom.Settings.TimeSlowdown);
        Assert.Equal(1, custom.Settings.PickupSlowdown);
        Assert.Null(custom.Settings.BreakInSlowdown);
        Assert.Null(custom.Settings.EventSlowdown);
        Assert.Equal((10, 0.1, 1), (custom.Settings.Danger.StartMultiplier, custom.Settings.Danger.EndMultiplier, custom.Settings.Danger.RampDays));
        Assert.Equal(new Dictionary<int, double> { [1002] = 2, [1005] = 10 }, custom.Settings.Danger.Locations);
    }

    [Fact]
    public void Danger_ramps_evenly_over_the_days_and_multiplies_by_the_location()
    {
        // The day multiplier climbs evenly from 1 on day 1 to 2 on day 30, so day 15 is 1 + 14/29.
        // Day -4 and an unknown day stay at 1, and day 40 stays at 2. The location's 3 multiplies
        // it, and 5 × 3 is capped at 10.
        var danger = new DangerRules(1, 2, 30, new Dictionary<int, double> { [1002] = 3 });

        Assert.Equal(1, danger.DayMultiplier(-4));
        Assert.Equal(1 + 14 / 29.0, danger.DayMultiplier(15), 9);
        Assert.Equal(2, danger.DayMultiplier(40));
        Assert.Equal(1, danger.DayMultiplier(null));
        Assert.Equal(6, danger.Multiplier(30, 1002));
        Assert.Equal(3, danger.Multiplier(null, 1002));
        Assert.Equal(10, (danger with { StartMultiplier = 5, RampDays = 1, EndMultiplier = 5 }).Multiplier(1, 1002));
    }

    [Fact]
    public void Sources_are_told_apart_by_effect_action_and_reward_set()
    {
        Assert.Equal(ExposureSource.Search, ExposureSources.ForEffect(1605));
        Assert.Equal(ExposureSource.Door, ExposureSources.ForEffect(1501));
        Assert.Equal(ExposureSource.Other, ExposureSources.ForEffect(1107));
        // A reward set's source depends on the action before it: 9500 is loot when an action is
        // given and a drop when none is.
        Assert.Equal(ExposureSource.Search, ExposureSources.ForRewardSet(9102, 1102));
        Assert.Equal(ExposureSource.Door, ExposureSources.ForRewardSet(9250, null));
        Assert.Equal(ExposureSource.Loot, ExposureSources.ForRewardSet(9500, 1936));
        Assert.Equal(ExposureSource.Drop, ExposureSources.ForRewardSet(9500, null));
    }

    [Fact]
    public void A_frames_gain_is_split_by_the_rates_paid()
    {
        // A frame's gain of 3 splits 1 to 2 by the two rates when running, and goes all to the
        // first rate otherwise. Zero rates also give it all to the first, and a NaN gain gives
        // nothing.
        Assert.Equal((1.0, 2.0), ExposureGains.SplitFrame(3, 1, 2, true));
        Assert.Equal((3.0, 0.0), ExposureGains.SplitFrame(3, 1, 2, false));
        Assert.Equal((3.0, 0.0), ExposureGains.SplitFrame(3, 0, 0, true));
        Assert.Equal((0.0, 0.0), ExposureGains.SplitFrame(double.NaN, 1, 2, true));
    }

    [Fact]
    public void A_trip_starts_once_from_waiting_and_ends_once()
    {
        // A trip starts and ends at most once between resets. After a reset, a start with true is
        // refused, which leaves nothing to end.
        var trip = new TripTracker();
        Assert.True(trip.TryStart(false));
        Assert.False(trip.TryStart(false));
        Assert.True(trip.TryEnd());
        Assert.False(trip.TryEnd());

        trip.Reset();
        Assert.False(trip.TryStart(true));
        Assert.False(trip.TryEnd());
    }
}
