/*
 * Holds which meter lines the page shows, and one reading of the meter.
 */
namespace Exposure.Core;

public sealed record MeterSettings(bool ShowNumbers, bool ShowTimeToFull, bool ShowCosts);

public readonly record struct MeterReading(double Current, int Max, double? PointsPerSecond);
