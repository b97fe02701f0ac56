/*
 * Totals exposure per source over one trip and the loot brought home, decides when a held summary
 * may be shown, and turns both into bilingual text or an English log line. TripTally collects only
 * between Start and End. TripTallyDelivery is called repeatedly with the wait it last returned and
 * the current time. TripTallyText then reads the tally and the optional loot.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Exposure.Core;

public sealed record TripLoot(int Kinds, int Count, long Value)
{
    public static readonly TripLoot Nothing = new(0, 0, 0);

    /// <summary>
    /// Entries with a count of zero or less are skipped. A negative price counts as zero, so the
    /// item still adds to kinds and count but not to value. Example: (3, 10) and (2, -5) give kinds
    /// 2, count 5, value 30; the long cast keeps each product from overflowing int.
    /// </summary>
    public static TripLoot FromItems(IEnumerable<(int Count, int Price)> items)
    {
        int kinds = 0;
        int count = 0;
        long value = 0;
        foreach (var (itemCount, price) in items)
            if (itemCount > 0)
            {
                kinds += 1;
                count += itemCount;
                value += (long)Math.Max(price, 0) * itemCount;
            }

        return new TripLoot(kinds, count, value);
    }
}

public sealed class TripTally
{
    /// <summary>
    /// Slots are indexed by each member's integer value, so Add and Of ignore any member whose
    /// value falls outside 0 to count minus one.
    /// </summary>
    private static readonly int SourceCount = Enum.GetValues(typeof(ExposureSource)).Length;

    private readonly double[] _gained = new double[SourceCount];

    public bool IsCollecting { get; private set; }

    public void Start()
    {
        // Clearing here makes each trip start from zero instead of adding to the last one.
        Array.Clear(_gained, 0, _gained.Length);
        IsCollecting = true;
    }

    public void End() => IsCollecting = false;

    public void Add(ExposureSource source, double amount)
    {
        // Drops amounts while not collecting, and drops zero, negative, infinite and NaN amounts;
        // the negated comparison is true for NaN.
        if (!IsCollecting || !(amount > 0) || double.IsInfinity(amount))
            return;
        int at = (int)source;
        if (at < 0 || at >= SourceCount)
            return;
        _gained[at] += amount;
    }

    public double Of(ExposureSource source)
    {
        int at = (int)source;
        return at >= 0 && at < SourceCount ? _gained[at] : 0;
    }

    public double Total()
    {
        double total = 0;
        foreach (double gained in _gained)
            total += gained;
        return total;
    }
}

public enum DeliveryAction { None, Show, GiveUp }

public readonly record struct SummaryWait(float EndedAt, float? HomeSince = null);

public readonly record struct DeliveryStep(SummaryWait? Wait, DeliveryAction Action);

public static class TripTallyDelivery
{
    public const float SettleSeconds = 3f;
    public const float GiveUpSeconds = 300f;

    /// <summary>
    /// A null wait returned means nothing is pending. Past 300 seconds after the trip ended, it
    /// gives up whether or not home is ready. Leaving home resets the settle timer. Example: ended
    /// at 100, ready at 110 records HomeSince 110; ready at 113 gives 3 ≥ 3, so Show.
    /// </summary>
    public static DeliveryStep Next(SummaryWait? wait, float now, bool isHomeReady)
    {
        if (wait is not { } entry)
            return new DeliveryStep(null, DeliveryAction.None);
        if (now - entry.EndedAt > GiveUpSeconds)
            return new DeliveryStep(null, DeliveryAction.GiveUp);
        if (!isHomeReady)
            return new DeliveryStep(entry with { HomeSince = null }, DeliveryAction.None);
        if (entry.HomeSince is not { } homeSince)
            return new DeliveryStep(entry with { HomeSince = now }, DeliveryAction.None);
        return now - homeSince >= SettleSeconds ? new DeliveryStep(null, DeliveryAction.Show) : new DeliveryStep(entry, DeliveryAction.None);
    }
}

public static class TripTallyText
{
    /// <summary>
    /// Rows whose amount is below this are left out of the body.
    /// </summary>
    private const double SmallestShown = 0.05;
    private const char LineBreak = '\n';

    public static string Title(bool isChinese) => isChinese ? "探索总结" : "Trip summary";

    /// <summary>
    /// The loot line comes first when loot is known; if no exposure row is shown, a single
    /// no-exposure line takes its place.
    /// </summary>
    public static string Body(TripTally tally, TripLoot? loot, bool isChinese)
    {
        List<string> exposure = ExposureLines(tally, isChinese);
        var lines = new List<string>();
        if (loot is not null)
            lines.Add(LootLine(loot, isChinese));
        if (exposure.Count > 0)
            lines.AddRange(exposure);
        else
            lines.Add(isChinese ? "这次探索没有增加暴露值。" : "No exposure added on this trip.");
        return string.Join(LineBreak, lines);
    }

    public static string LootLine(TripLoot loot, bool isChinese)
    {
        if (loot.Count <= 0)
            return isChinese ? "带回家：没有新物品" : "Brought home: nothing new";
        // The worth suffix is omitted when the value is zero or negative.
        string value = loot.Value <= 0 ? "" : isChinese ? "，价值 " + Whole(loot.Value) + "$" : ", worth " + Whole(loot.Value) + "$";
        return isChinese
            ? $"带回家：{Whole(loot.Count)} 件物品（{Whole(loot.Kinds)} 种）{value}"
            : $"Brought home: {Whole(loot.Count)} {Plural(loot.Count, "item", "items")} ({Whole(loot.Kinds)} {Plural(loot.Kinds, "kind", "kinds")}){value}";
    }

    /// <summary>
    /// Unlike Body, lists every source separately, including zeros, and reports null loot as
    /// unreadable.
    /// </summary>
    public static string LogLine(TripTally tally, TripLoot? loot)
    {
        var exposure = new List<string>();
        foreach (ExposureSource source in Enum.GetValues(typeof(ExposureSource)))
            exposure.Add(source.ToString().ToLowerInvariant() + " " + Amount(tally.Of(source)));
        string homecoming = loot is null
            ? "loot brought home could not be read"
            : $"brought home {Whole(loot.Count)} items ({Whole(loot.Kinds)} kinds) worth {Whole(loot.Value)}$";
        return $"trip summary: exposure {string.Join(", ", exposure)}, total {Amount(tally.Total())}; {homecoming}";
    }

    /// <summary>
    /// Below 10 keeps at most one decimal, from 10 up rounds to whole: 3.46 gives "3.5", 12.6 gives
    /// "13"; invariant culture keeps the dot.
    /// </summary>
    public static string Amount(double amount) =>
        amount.ToString(amount >= 10 ? "0" : "0.#", CultureInfo.InvariantCulture);

    private static List<string> ExposureLines(TripTally tally, bool isChinese)
    {
        string colon = isChinese ? "：" : ": ";
        (double amount, string name)[] rows =
        [
            (tally.Of(ExposureSource.Time), isChinese ? "时间" : "Time"),
            (tally.Of(ExposureSource.Running), isChinese ? "跑步" : "Running"),
            (tally.Of(ExposureSource.Search) + tally.Of(ExposureSource.Loot) + tally.Of(ExposureSource.Door)
                + tally.Of(ExposureSource.Drop),
                isChinese ? "翻找、拾取和开门" : "Searching, looting and doors"),
            (tally.Of(ExposureSource.Event), isChinese ? "事件" : "Events"),
            (tally.Of(ExposureSource.Other), isChinese ? "其他" : "Other")
        ];
        var lines = new List<string>();
        foreach (var (amount, name) in rows)
            if (amount >= SmallestShown)
                lines.Add(name + colon + Amount(amount));
        return lines;
    }

    private static string Whole(long value) => value.ToString(CultureInfo.InvariantCulture);

    private static string Plural(long count, string one, string many) => count == 1 ? one : many;
}
