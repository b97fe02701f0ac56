/*
 * Checks exposure warnings. End-to-end runs through HostRun check the log lines, notices, the
 * alarm sound, and pausing through Time Control or an explanation of why the game was not paused.
 * Direct calls check WarningRules for parsing thresholds, stepping from one reading to the next
 * and deciding a pause, and WarningText for the wording. Across runs each threshold warns at most
 * once a trip, and the log line stays even when the notice and sound are off.
 */
using Exposure.Core;

namespace Exposure.Tests;

public class WarningTests
{
    private const string Vanilla = "[Exposure]\nPreset = Vanilla\n";
    /// <summary>
    /// An empty Thresholds leaves PauseAt 60 as the only point that warns.
    /// </summary>
    private const string PauseAt60 = Vanilla + "[Warnings]\nThresholds = \nPauseAt = 60\n";
    private const string Notice = "[notice Exposure/exposure.warning, warning] ";

    [Fact]
    public void Each_percent_is_logged_shown_and_sounded_once_a_trip()
    {
        // With the default 50, 75 and 90, trip one crosses 50 and 75 and trip two crosses 50
        // again. That gives two 50% lines, one 75% line, no 90% line and three alarms, one per
        // warning.
        var output = HostRun.Play(Vanilla, "explore 1002", "wait 80", "leave", "explore 1002", "wait 55");

        Assert.Equal(2, HostRun.Count(output, "] exposure reached 50% of the bar (50"));
        Assert.Equal(1, HostRun.Count(output, "] exposure reached 75% of the bar (75"));
        Assert.Equal(0, HostRun.Count(output, "reached 90%"));
        Assert.Equal(2, HostRun.Count(output, Notice + "Exposure at 50%"));
        Assert.Equal(3, HostRun.Count(output, "[sound] exposure alarm"));
    }

    [Fact]
    public void Notice_and_sound_can_be_turned_off_but_not_the_log_line()
    {
        var output = HostRun.Play(Vanilla + "[Warnings]\nToast = false\nSound = false\n", "explore 1002", "wait 55");

        Assert.Contains("] exposure reached 50% of the bar (50", output);
        Assert.DoesNotContain("[notice", output);
        Assert.DoesNotContain("[sound]", output);
    }

    [Fact]
    public void Without_Time_Control_or_its_expedition_switch_the_game_is_not_paused_and_says_why()
    {
        var alone = HostRun.Play(PauseAt60, "explore 1002", "wait 62", "wait 1");
        // Time Control is loaded but no switch is set in its cfg, so the warning reports
        // TimeControlOnExpeditions as off.
        var switchedOff = new HostRun().Config(HostRun.ExposureCfg, PauseAt60).Run(["TimeControl"], "explore 1002", "wait 62", "wait 1");

        Assert.Contains("of 100), not paused: Time Control is not installed", alone);
        Assert.Contains(Notice + "Exposure at 60%\n    Not paused: pausing on expeditions needs Time Control.", alone);
        Assert.Contains("of 100), not paused: Time Control's TimeControlOnExpeditions is off", switchedOff);
        Assert.Contains("    Not paused: turn on TimeControlOnExpeditions in Time Control.", switchedOff);
        // Nothing paused the game, so exposure kept rising to 63 over the 63 seconds.
        Assert.Equal("exposure 63 / 100", HostRun.Exposures(switchedOff)[^1]);
    }

    [Fact]
    public void Time_Control_pauses_the_game_until_a_speed_button_and_a_paused_game_stays_so()
    {
        var host = new HostRun().Config(HostRun.ExposureCfg, PauseAt60)
            .Config(HostRun.TimeControlCfg, "[Expeditions]\nTimeControlOnExpeditions = true\n");
        // The pause at 60 holds exposure still through "wait 5", so readings 1 and 2 are equal,
        // until "speed 1" resumes it. On trip two, "speed 0" pauses the game before 60 is crossed,
        // so the crossing reports that the game was already paused.
        var output = host.Run(["TimeControl"], "explore 1002", "wait 62", "wait 5", "speed 1", "wait 5",
            "leave", "explore 1002", "wait 55", "speed 0", "search 1104", "wait 1");
        var exposures = HostRun.Exposures(output);

        Assert.Contains("of 100), paused the game", output);
        Assert.Contains("    Game paused. Press a speed button or the pause key to carry on.", output);
        Assert.Equal(exposures[1], exposures[2]);
        Assert.Equal("exposure 65.1 / 100", exposures[4]);
        Assert.Contains("] exposure reached 60% of the bar (65 of 100), the game was already paused", output);
    }

    [Fact]
    public void Notices_follow_the_games_language()
    {
        var output = HostRun.Play(PauseAt60, "language zh", "explore 1002", "wait 62");

        Assert.Contains(Notice + "暴露值已达 60%\n    未暂停：探索时暂停需要安装 Time Control。", output);
    }

    [Fact]
    public void Thresholds_are_read_leniently_into_sorted_percents()
    {
        // The percent sign, the full-width comma, spaces and semicolons all separate entries. The
        // out-of-range 200 and -10 are dropped, as are "x" and 12.5, the duplicate 50 is kept
        // once, and the result is sorted.
        Assert.Equal([25, 50], WarningRules.ParseThresholds("50% 25，200 x;50 -10 12.5"));
        Assert.Empty(WarningRules.ParseThresholds(" "));
        Assert.Equal(100, WarningRules.ClampPauseAt(250));
        // A bar with a maximum of zero gives 0 percent instead of dividing by zero.
        Assert.Equal(0, WarningRules.Percent(5, 0));
    }

    [Fact]
    public void A_reading_reports_the_highest_percent_it_newly_crossed_and_a_due_pause()
    {
        var levels = new WarningLevels([25, 50, 75], 60);

        // The first reading after Start only records 55, even though it lies past 25 and 50. From
        // 40 to 62 the reading crosses 50 and 60, reports the higher 60 and makes the pause due. A
        // drop to 61 keeps the mark at 62. Going from 62 to 70 crosses no new point.
        var first = WarningRules.Next(WarningWatch.Start, 55, levels);
        var crossed = WarningRules.Next(new WarningWatch(40), 62, levels);
        var fallen = WarningRules.Next(new WarningWatch(62), 61, levels);
        var past = WarningRules.Next(new WarningWatch(62), 70, levels);

        Assert.Equal(new WarningStep(new WarningWatch(55), null, false), first);
        Assert.Equal(new WarningStep(new WarningWatch(62), 60, true), crossed);
        Assert.Equal(new WarningStep(new WarningWatch(62), null, false), fallen);
        Assert.Equal(new WarningStep(new WarningWatch(70), null, false), past);
        // A PauseAt of 0 never makes a pause due.
        Assert.False(WarningRules.Next(new WarningWatch(0), 70, levels with { PauseAt = 0 }).IsPauseDue);
    }

    [Fact]
    public void A_due_pause_is_decided_by_the_first_reason_that_holds()
    {
        // The arguments read as due, Time Control installed, its expedition switch on, already
        // paused and trip ending. They are tested in the order due, trip ending, installed,
        // switch, already paused, so each case fails only at the first check that doesn't hold.
        Assert.Equal(PauseOutcome.NotDue, WarningRules.DecidePause(false, false, false, true, true));
        Assert.Equal(PauseOutcome.TripEnding, WarningRules.DecidePause(true, false, false, false, true));
        Assert.Equal(PauseOutcome.NeedsTimeControl, WarningRules.DecidePause(true, false, true, true, false));
        Assert.Equal(PauseOutcome.NeedsTimeControlOnExpeditions, WarningRules.DecidePause(true, true, false, true, false));
        Assert.Equal(PauseOutcome.AlreadyPaused, WarningRules.DecidePause(true, true, true, true, false));
        Assert.Equal(PauseOutcome.Pauses, WarningRules.DecidePause(true, true, true, false, false));
    }

    [Fact]
    public void Warning_text_has_a_body_only_where_the_pause_needs_telling()
    {
        // The bar value 60.25 is printed with one decimal, as 60.3.
        Assert.Equal("exposure reached 50% of the bar (60.3 of 120), paused the game",
            WarningText.LogLine(50, 60.25, 120, PauseOutcome.Pauses));
        // An already paused game needs no explanation, so no body is given.
        Assert.Null(WarningText.Body(PauseOutcome.AlreadyPaused, false));
        Assert.Equal("Exposure at 75%", WarningText.Title(75, false));
    }
}
