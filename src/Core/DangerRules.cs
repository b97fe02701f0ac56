/*
 * Holds the day ramp and the per-location multipliers, and computes the factor for a given day and
 * location. DayMultiplier interpolates linearly between the clamped start and end values.
 * Multiplier multiplies that result by the location's clamped factor and clamps the product again.
 */
using System;
using System.Collections.Generic;

namespace Exposure.Core;

// Rules that raise exposure on top of the other settings. Off by default, so
// a plain install is unchanged.
public sealed record DangerRules(
    double StartMultiplier,
    double EndMultiplier,
    int RampDays,
    IReadOnlyDictionary<int, double> Locations)
{
    public const double MinMultiplier = 0.1;
    public const double MaxMultiplier = 10;

    // NaN becomes 1; any other value is held within the allowed range.
    public static double ClampMultiplier(double multiplier) =>
        double.IsNaN(multiplier) ? 1 : Math.Clamp(multiplier, MinMultiplier, MaxMultiplier);

    public static readonly DangerRules None = new(1, 1, 1, new Dictionary<int, double>());

    // A missing day leaves just the location multiplier; `None` changes nothing.
    public double Multiplier(int? day, int mapId) =>
        ClampMultiplier(DayMultiplier(day) *
            (Locations.TryGetValue(mapId, out double locationMultiplier) ? ClampMultiplier(locationMultiplier) : 1));

    // Interpolated between day 1 and RampDays. RampDays 1 holds EndMultiplier
    // from the first day; a day before day 1 is treated as day 1.
    public double DayMultiplier(int? day)
    {
        if (day is not { } countedDay) return 1;

        double start = ClampMultiplier(StartMultiplier);
        double end = ClampMultiplier(EndMultiplier);
        // For example, with start 1, end 2 and RampDays 30, day 15 gives progress 14/29, about
        // 0.48, so a factor of about 1.48; day 40 stops at 2.
        double progress = RampDays <= 1
            ? 1
            : Math.Clamp((countedDay - 1) / (double)(RampDays - 1), 0, 1);

        return start + (end - start) * progress;
    }
}
