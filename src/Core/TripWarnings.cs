/*
 * Immutable records for exposure warnings: thresholds and pause point, toast and sound switches,
 * and a watch starting with no highest percent recorded.
 */
using System.Collections.Generic;

namespace Exposure.Core;

public sealed record WarningLevels(IReadOnlyList<int> Thresholds, int PauseAt);

public sealed record WarningSettings(WarningLevels Levels, bool IsToastOn, bool IsSoundOn);

public readonly record struct WarningWatch(double? HighestPercent)
{
    public static readonly WarningWatch Start = new(null);
}

public readonly record struct WarningStep(WarningWatch Watch, int? ReachedAt, bool IsPauseDue);
