/*
 * Turns a preset name and the user's raw choices into a ResolvedExposure. Resolve parses the
 * preset and the location text, then either uses a fixed ExposureSettings for a named preset or
 * builds one from the choices through Custom. Custom clamps every slowdown to the chosen floor.
 * Ignored location entries are returned in every case, but location multipliers and danger
 * settings reach only the custom result, so named presets keep DangerRules.None.
 */
namespace Exposure.Core;

public enum ExposurePreset { Custom, Vanilla, Relaxed, Tourist, Hardcore }

public sealed record ExposureChoices(
    string Preset,
    double TimeSlowdown,
    bool IsRunningExposed,
    double LootSlowdown,
    double SearchSlowdown,
    double PickupSlowdown,
    double BreakInSlowdown,
    double EventSlowdown,
    bool IsFasterThanGameAllowed,
    double DangerStart,
    double DangerEnd,
    int RampDays,
    string Locations);

public sealed record ResolvedExposure(
    ExposurePreset Preset,
    ExposureSettings Settings,
    IReadOnlyList<string> IgnoredLocations);

public static class ExposurePresets
{
    public static ExposurePreset Parse(string name)
    {
        var trimmed = name?.Trim();
        // Matching ignores case after trimming. A null or unknown name matches nothing, so
        // FirstOrDefault returns the enum's default value, which Resolve treats like any other
        // preset.
        return All.FirstOrDefault(preset => string.Equals(preset.ToString(), trimmed, StringComparison.OrdinalIgnoreCase));
    }

    public static ResolvedExposure Resolve(ExposureChoices choices)
    {
        var preset = Parse(choices.Preset);
        var locations = LocationList.Parse(choices.Locations);

        var settings = preset switch
        {
            ExposurePreset.Vanilla => new ExposureSettings(1, true, 1),
            ExposurePreset.Relaxed => new ExposureSettings(2, false, 2),
            ExposurePreset.Tourist => new ExposureSettings(5, false, 5),
            ExposurePreset.Hardcore => new ExposureSettings(0.75, true, 0.75) { IsFasterThanGameAllowed = true },
            _ => Custom(choices, locations),
        };

        return new ResolvedExposure(preset, settings, locations.Ignored);
    }

    static ExposureSettings Custom(ExposureChoices choices, LocationList locations)
    {
        // Allowing faster-than-game lowers the floor from 1 to 0.25 for every slowdown built
        // below.
        var floor = choices.IsFasterThanGameAllowed ? ExposureRules.FasterFloor : ExposureRules.MinSlowdown;
        // A ramp of zero or negative days becomes 1.
        var danger = new DangerRules(
            DangerRules.ClampMultiplier(choices.DangerStart),
            DangerRules.ClampMultiplier(choices.DangerEnd),
            Math.Max(1, choices.RampDays),
            locations.Multipliers);

        return new ExposureSettings(
            ExposureRules.ClampSlowdown(choices.TimeSlowdown, floor),
            choices.IsRunningExposed,
            ExposureRules.ClampSlowdown(choices.LootSlowdown, floor))
        {
            SearchSlowdown = OwnSlowdown(choices.SearchSlowdown, floor),
            PickupSlowdown = OwnSlowdown(choices.PickupSlowdown, floor),
            BreakInSlowdown = OwnSlowdown(choices.BreakInSlowdown, floor),
            EventSlowdown = OwnSlowdown(choices.EventSlowdown, floor),
            IsFasterThanGameAllowed = choices.IsFasterThanGameAllowed,
            Danger = danger,
        };
    }

    /// <summary>
    /// A NaN, zero or negative value gives null, so OneOffSlowdown falls back to LootSlowdown for
    /// that source; for example, a SearchSlowdown of 0 makes searches use the loot slowdown.
    /// </summary>
    static double? OwnSlowdown(double slowdown, double floor)
        => double.IsNaN(slowdown) || slowdown <= 0 ? null : ExposureRules.ClampSlowdown(slowdown, floor);

    /// <summary>
    /// Static fields initialise in text order, so Names must stay after All.
    /// </summary>
    static readonly ExposurePreset[] All = (ExposurePreset[])Enum.GetValues(typeof(ExposurePreset));

    public static IReadOnlyList<string> Names { get; } = All.Select(preset => preset.ToString()).ToArray();
}
