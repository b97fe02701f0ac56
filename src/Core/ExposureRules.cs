/*
 * Holds the resolved slowdowns and the arithmetic that applies them. ExposureSettings picks the
 * slowdown for a rate or a one-off source and passes it, with the current danger multiplier,
 * through ExposureRules.Effective. It then divides the game's rate or amount by the result, which
 * is always clamped between the floor and 100. One-off amounts also return a fractional remainder
 * that the caller must pass back on the next call.
 */
namespace Exposure.Core;

public sealed record ExposureSettings(double TimeSlowdown, bool IsRunningExposed, double LootSlowdown)
{
    public double? SearchSlowdown { get; init; }
    public double? PickupSlowdown { get; init; }
    public double? BreakInSlowdown { get; init; }
    public double? EventSlowdown { get; init; }
    public bool IsFasterThanGameAllowed { get; init; }
    public DangerRules Danger { get; init; } = DangerRules.None;

    /// <summary>
    /// The floor is 1 normally and 0.25 when faster-than-game is allowed; the same floor is used at
    /// every clamp.
    /// </summary>
    public double Floor
        => IsFasterThanGameAllowed ? ExposureRules.FasterFloor : ExposureRules.MinSlowdown;

    /// <summary>
    /// A source-specific slowdown left null falls back to LootSlowdown.
    /// </summary>
    public double OneOffSlowdown(ExposureSource source) => source switch
    {
        ExposureSource.Search => SearchSlowdown ?? LootSlowdown,
        ExposureSource.Loot => PickupSlowdown ?? LootSlowdown,
        ExposureSource.Door => BreakInSlowdown ?? LootSlowdown,
        ExposureSource.Event => EventSlowdown ?? LootSlowdown,
        _ => LootSlowdown,
    };

    /// <summary>
    /// Example: TimeSlowdown 4 with a clamped danger multiplier of 2 gives 2, so a game rate of 1
    /// becomes 0.5.
    /// </summary>
    public float TimeRate(float gameRate, double danger)
        => ExposureRules.TimeRate(gameRate, ExposureRules.Effective(TimeSlowdown, danger, Floor), Floor);

    /// <summary>
    /// When running is exposed the base slowdown is 1, so only danger combined with the 0.25 floor
    /// can change it: danger 2 gives 0.5, which doubles the rate. Otherwise positive rates become
    /// 0.
    /// </summary>
    public float RunRate(float gameRate, double danger)
        => IsRunningExposed
            ? ExposureRules.TimeRate(gameRate, ExposureRules.Effective(ExposureRules.MinSlowdown, danger, Floor), Floor)
            : ExposureRules.RunRate(gameRate, false);

    public (int Value, double Carried) OneOff(ExposureSource source, int value, double carried, double danger)
        => ExposureRules.OneOff(value, ExposureRules.Effective(OneOffSlowdown(source), danger, Floor), carried, Floor);
}

public static class ExposureRules
{
    public const double MinSlowdown = 1;
    public const double MaxSlowdown = 100;
    public const double FasterFloor = 0.25;

    /// <summary>
    /// NaN always becomes 1, even when the floor is 0.25.
    /// </summary>
    public static double ClampSlowdown(double slowdown, double floor = MinSlowdown)
        => double.IsNaN(slowdown) ? MinSlowdown : Math.Clamp(slowdown, floor, MaxSlowdown);

    /// <summary>
    /// Danger divides the slowdown, so higher danger speeds things up until the floor is reached;
    /// the quotient is clamped again.
    /// </summary>
    public static double Effective(double slowdown, double danger, double floor = MinSlowdown)
        => ClampSlowdown(ClampSlowdown(slowdown, floor) / DangerRules.ClampMultiplier(danger), floor);

    public static float TimeRate(float gameRate, double slowdown, double floor = MinSlowdown)
        => gameRate <= 0 ? gameRate : (float)(gameRate / ClampSlowdown(slowdown, floor));

    public static float RunRate(float gameRate, bool isRunningExposed)
        => !isRunningExposed && !(gameRate <= 0) ? 0f : gameRate;

    // Scales a one-shot amount, carrying the fraction forward so that nothing is lost
    // when the scaled amount rounds down to zero.
    public static (int Value, double Carried) OneOff(int value, double slowdown, double carried,
        double floor = MinSlowdown)
    {
        // Non-positive amounts are returned unchanged and leave the carry untouched.
        if (value <= 0)
            return (value, carried);

        // Example: value 1 with slowdown 4 gives (0, 0.25); the fourth such call reaches 1.0 and
        // returns (1, 0). A slowdown of 0.75 turns 3 into 4.
        var scaled = value / ClampSlowdown(slowdown, floor) + carried;
        var whole = Math.Floor(scaled);
        return ((int)whole, scaled - whole);
    }
}
