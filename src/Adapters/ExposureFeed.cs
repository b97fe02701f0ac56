using Exposure.Core;
using GameCore.HotUpdate.Battle.Logic;

namespace Exposure.Adapters;

/// <summary>
/// Reports exposure gains, frames and trips to whatever listens, and holds the preview
/// of one-off exposure.
/// </summary>
internal static class ExposureFeed
{
    /// <summary>Exposure the game added, and from which source.</summary>
    public static event Action<ExposureSource, double>? Gained;

    /// <summary>An exploration frame completed, and how much real time it took to get here.</summary>
    public static event Action<ExploreManager, float>? Ticked;

    /// <summary>A trip began.</summary>
    public static event Action? TripStarted;

    /// <summary>A trip ended.</summary>
    public static event Action? TripEnded;

    /// <summary>
    /// One-off exposure as the meter will report it after the settings are applied.
    /// The patch installs this; until then a value is passed through as it is.
    /// </summary>
    public static Func<ExposureSource, int, int> PreviewOneOff { get; set; } =
        (_, value) => value;

    /// <summary>Reports a gain.</summary>
    public static void RaiseGained(ExposureSource source, double amount) =>
        Gained?.Invoke(source, amount);

    /// <summary>Reports a frame.</summary>
    public static void RaiseTicked(ExploreManager manager, float unscaledSeconds) =>
        Ticked?.Invoke(manager, unscaledSeconds);

    /// <summary>Reports the trip begun.</summary>
    public static void RaiseTripStarted() => TripStarted?.Invoke();

    /// <summary>Reports the trip ended.</summary>
    public static void RaiseTripEnded() => TripEnded?.Invoke();
}
