/*
 * Tests the exposure meter shown in the game's web UI. Host runs are read through the [webview]
 * lines the printing webview writes. Direct calls check the rate, text, JSON and cost pieces the
 * meter is built from.
 */
using Exposure.Core;

namespace Exposure.Tests;

public class MeterTests
{
    private const string Install = "[webview] // The exposure meter";
    private const string Set = "[webview] window.__slexposure&&window.__slexposure.set(";

    [Fact]
    public void The_meter_installs_its_script_and_sends_the_state_only_when_it_changes()
    {
        // The wait at speed 0 keeps exposure still, so the time to full goes to null before leave
        // sends the empty state. The loop below checks that no state is sent twice in a row.
        var output = HostRun.Play("", "explore 1002", "wait 10", "speed 0", "wait 2", "leave");
        var lines = HostRun.Lines(output).Where(line => line.StartsWith("[webview]")).ToArray();

        Assert.Equal(3, HostRun.Count(output, Install));
        Assert.StartsWith(Install, lines[0]);
        Assert.Equal(Set + "{\"numbers\":\"0 / 100\",\"full\":null,\"costs\":{\"1\":10,\"2\":10,\"3\":5}})", lines[1]);
        Assert.Contains("\"full\":\"full in about 3 min\"", output);
        // Standing still for a second drops the time to full.
        Assert.Equal(Set + "{\"numbers\":\"5 / 100\",\"full\":null,\"costs\":{\"1\":10,\"2\":10,\"3\":5}})", lines[^2]);
        Assert.Equal(Set + HostRun.EmptyState + ")", lines[^1]);
        for (var i = 1; i < lines.Length; i++)
            Assert.False(lines[i] == lines[i - 1] && lines[i].StartsWith(Set), "sent twice: " + lines[i]);
    }

    [Fact]
    public void Each_meter_line_can_be_turned_off()
    {
        var output = HostRun.Play("[Meter]\nShowNumbers = false\nShowTimeToFull = false\nShowCosts = false\n",
            "explore 1002", "wait 3");

        Assert.Equal(1, HostRun.Count(output, Set));
        Assert.Contains(Set + HostRun.EmptyState + ")", output);
    }

    [Fact]
    public void The_time_to_full_follows_the_games_language()
    {
        var output = HostRun.Play("", "language zh", "explore 1002", "wait 2");

        Assert.Contains("\"full\":\"\\u7ea63\\u5206\\u949f\\u540e\\u6da8\\u6ee1\"", output);
    }

    [Fact]
    public void The_rate_counts_steady_rises_over_its_window_and_not_steps_or_stillness()
    {
        // The first sample is a baseline, and half a second of history gives no rate. The 28-point
        // jump in 0.05 s adds its time but not its rise, giving 2 over 1.05 s. A still second
        // clears the rate, and after sixteen steady seconds only the rise of 3 a second remains.
        var rate = new MeterRate();
        rate.Add(0.5, 10);
        rate.Add(0.5, 11);
        Assert.Null(rate.PointsPerSecond);

        rate.Add(0.5, 12);
        rate.Add(0.05, 40);
        Assert.Equal(2 / 1.05, rate.PointsPerSecond!.Value, 9);

        rate.Add(1, 40);
        Assert.Null(rate.PointsPerSecond);

        for (var i = 1; i <= 16; i++) rate.Add(1, 40 + 3 * i);
        Assert.Equal(3, rate.PointsPerSecond!.Value, 9);

        rate.Reset();
        rate.Add(2, 50);
        Assert.Null(rate.PointsPerSecond);
    }

    [Fact]
    public void Meter_text_rounds_the_time_to_full_by_its_size()
    {
        // Numbers drop the fraction and stop at 0. At 1 point a second, 52 seconds left shows as
        // 55 s, half a second as 5 s and 100 seconds as 2 min. 100 points at 0.015 a second shows
        // as 2 h. A full bar or no rate gives null.
        Assert.Equal("0 / 100", MeterText.Numbers(-3, 100));
        Assert.Equal("62 / 100", MeterText.Numbers(62.9, 100));
        Assert.Equal("full in about 55 s", MeterText.TimeToFull(48, 100, 1, false));
        Assert.Equal("full in about 5 s", MeterText.TimeToFull(99.5, 100, 1, false));
        Assert.Equal("full in about 2 min", MeterText.TimeToFull(0, 100, 1, false));
        Assert.Equal("full in about 2 h", MeterText.TimeToFull(0, 100, 0.015, false));
        Assert.Equal("约55秒后涨满", MeterText.TimeToFull(48, 100, 1, true));
        Assert.Null(MeterText.TimeToFull(100, 100, 1, false));
        Assert.Null(MeterText.TimeToFull(10, 100, null, false));
    }

    [Fact]
    public void The_page_state_is_ascii_json_with_costs_in_order()
    {
        var json = MeterPageState.Json(new MeterSettings(true, true, true), new MeterReading(5, 100, null),
            new Dictionary<int, int> { [12] = 3, [2] = 10 }, false);
        var hidden = MeterPageState.Json(new MeterSettings(false, true, false), new MeterReading(5, 100, 1),
            new Dictionary<int, int> { [2] = 10 }, true);

        Assert.Equal("{\"numbers\":\"5 / 100\",\"full\":null,\"costs\":{\"2\":10,\"12\":3}}", json);
        Assert.Equal("{\"numbers\":null,\"full\":\"\\u7ea62\\u5206\\u949f\\u540e\\u6da8\\u6ee1\",\"costs\":null}", hidden);
    }

    [Fact]
    public void A_click_costs_its_charged_steps_and_the_reward_under_the_last_action()
    {
        // The search's 10 counts, the break-in's 0 is dropped and the bag-opening step is left
        // out. The reward set is loot because an action precedes it, and a drop with none. Halving
        // each part previews 5 + 3 = 8.
        var parts = MeterCosts.Parts(new RewardStep(9500, 6),
        [
            new ActionStep(1104, 1104, "Action/Default_Search", 10),
            new ActionStep(1102, 1102, "Action/Default_BreakIn", 0),
            new ActionStep(1106, 1105, MeterCosts.OpenBagTree, 4),
        ]);

        Assert.Equal([new CostPart(ExposureSource.Search, 10), new CostPart(ExposureSource.Loot, 6)], parts);
        Assert.Equal(8, MeterCosts.Preview(parts, (_, value) => value / 2));
        Assert.Equal([new CostPart(ExposureSource.Drop, 6)], MeterCosts.Parts(new RewardStep(9500, 6), []));
    }
}
