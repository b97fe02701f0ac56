/*
 * Checks the per-trip exposure tally and the summary given when a trip ends. End-to-end runs
 * through HostRun check the log line and the notice, including summaries given up with a reason
 * and the ShowSummary switch. Direct calls check delivery timing in TripTallyDelivery, the
 * filtering in TripTally, the counting in TripLoot and the wording in TripTallyText.
 */
using Exposure.Core;

namespace Exposure.Tests;

public class TripSummaryTests
{
    private const string Notice = "[notice Exposure/exposure.trip] ";

    [Fact]
    public void A_trip_is_summed_up_by_source_and_loot_once_home_has_settled()
    {
        var output = HostRun.Play("[Exposure]\nRunningAddsExposure = true\n", "explore 1002", "wait 2", "wait 2 run",
            "search 1104", "open 3", "pickup 9500", "leave", "wait 2", "wait 3");
        // Everything before the final wait: two seconds at home are not yet enough for the
        // summary, so none may appear here.
        var afterTwoSeconds = output[..output.IndexOf("> wait 3", StringComparison.Ordinal)];

        Assert.DoesNotContain("] trip summary: ", afterTwoSeconds);
        // The total adds every source: 2+2+5+5+0+0+3+0 = 17. The notice below folds search, loot,
        // door and drop into one line, 5+5+0+3 = 13, and leaves out the groups that are zero.
        Assert.Contains("[Info: Exposure] trip summary: exposure time 2, running 2, search 5, loot 5, door 0, event 0, " +
            "drop 3, other 0, total 17; brought home 8 items (2 kinds) worth 110$\n", output);
        Assert.Contains(Notice + "Trip summary\n    Brought home: 8 items (2 kinds), worth 110$\n    Time: 2\n    Running: 2\n" +
            "    Searching, looting and doors: 13\n", output);
    }

    [Fact]
    public void ShowSummary_off_keeps_the_log_line_and_drops_the_notice()
    {
        var output = HostRun.Play("[Trip]\nShowSummary = false\n", "explore 1002", "wait 1", "leave", "wait 5");

        Assert.Contains("] trip summary: exposure time 0.5,", output);
        Assert.DoesNotContain(Notice, output);
    }

    [Fact]
    public void A_summary_not_shown_is_logged_with_the_reason_and_notices_follow_the_language()
    {
        // Trip one is given up after 301 seconds without reaching home, trip two because trip
        // three starts first, so only trip three's summary becomes a notice, worded in Chinese.
        var output = HostRun.Play("", "language zh", "explore 1002", "wait 1", "quit", "wait 301",
            "explore 1001", "wait 1", "quit", "explore 1002", "wait 1", "leave", "wait 5");

        Assert.Contains("total 0.5; loot brought home could not be read (not shown: home did not load within 300 seconds)", output);
        Assert.Contains("total 0.5; loot brought home could not be read (not shown: another expedition started first)", output);
        Assert.Equal(1, HostRun.Count(output, Notice));
        Assert.Contains(Notice + "探索总结\n    带回家：没有新物品\n    时间：0.5\n", output);
    }

    [Fact]
    public void Delivery_waits_for_home_to_settle_and_gives_up_after_five_minutes()
    {
        var wait = new SummaryWait(100);

        // Going home at 110 only records HomeSince; leaving home at 112 resets it; three seconds
        // at home by 113 shows the summary and clears the wait. At 400.5 it gives up, since 300.5
        // seconds have passed since the 100 the wait began with, although only 290.5 have passed
        // since HomeSince. A null wait does nothing.
        Assert.Equal(new DeliveryStep(wait with { HomeSince = 110 }, DeliveryAction.None), TripTallyDelivery.Next(wait, 110, true));
        Assert.Equal(new DeliveryStep(wait, DeliveryAction.None), TripTallyDelivery.Next(wait with { HomeSince = 110 }, 112, false));
        Assert.Equal(new DeliveryStep(null, DeliveryAction.Show), TripTallyDelivery.Next(wait with { HomeSince = 110 }, 113, true));
        Assert.Equal(new DeliveryStep(null, DeliveryAction.GiveUp), TripTallyDelivery.Next(wait with { HomeSince = 110 }, 400.5f, true));
        Assert.Equal(new DeliveryStep(null, DeliveryAction.None), TripTallyDelivery.Next(null, 113, true));
    }

    [Fact]
    public void The_tally_counts_only_real_gains_of_a_trip_under_way()
    {
        // Only the 2.5 from Drop counts. The gain before Start, NaN, infinity, the negative
        // amount, unknown source 42 and the gain after End are all left out.
        var tally = new TripTally();
        tally.Add(ExposureSource.Time, 5);
        tally.Start();
        tally.Add(ExposureSource.Drop, 2.5);
        tally.Add(ExposureSource.Time, double.NaN);
        tally.Add(ExposureSource.Time, double.PositiveInfinity);
        tally.Add(ExposureSource.Event, -1);
        tally.Add((ExposureSource)42, 1);
        tally.End();
        tally.Add(ExposureSource.Other, 1);

        Assert.Equal(2.5, tally.Total());
        Assert.Equal("Searching, looting and doors: 2.5", TripTallyText.Body(tally, null, false));
        // Starting again leaves a zero total, so the body says no exposure was added, and one
        // stack of one item reads in the singular.
        tally.Start();
        Assert.Equal("Brought home: 1 item (1 kind)\nNo exposure added on this trip.",
            TripTallyText.Body(tally, TripLoot.FromItems([(1, 0)]), false));
    }

    [Fact]
    public void Loot_counts_kinds_and_worth_of_the_stacks_brought_home()
    {
        // The zero-count stack adds no kind, so there are 3 kinds and 3+2+1 = 6 items. Worth is
        // 3×10 plus 1×int.MaxValue, the negative worth adds nothing, and the sum is kept as a long
        // so it does not overflow.
        var loot = TripLoot.FromItems([(3, 10), (2, -5), (0, 99), (1, int.MaxValue)]);

        Assert.Equal(new TripLoot(3, 6, 30 + (long)int.MaxValue), loot);
        Assert.Equal("带回家：6 件物品（3 种），价值 2147483677$", TripTallyText.LootLine(loot, true));
        // The two examples show rounding at two sizes: 12.6 becomes the whole number 13, while
        // 3.46 keeps one decimal as 3.5.
        Assert.Equal("12.6 rounds to 13, 3.46 to 3.5", $"12.6 rounds to {TripTallyText.Amount(12.6)}, 3.46 to {TripTallyText.Amount(3.46)}");
    }
}
