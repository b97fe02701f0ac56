/*
 * Reads the warning settings and decides, reading by reading, which percentage of the exposure bar
 * has just been crossed and whether the game should pause. ParseThresholds and ClampPauseAt turn
 * settings into WarningLevels, and Percent turns raw exposure into a reading. Next folds each
 * reading into a WarningWatch that the caller keeps and passes back on the next call. DecidePause
 * then ranks the reasons a due pause does or does not happen; note that its switch tuple lists
 * isPaused third and isTimeControlOnExpeditions last, unlike the parameters.
 */
using System.Globalization;

namespace Exposure.Core;

public enum PauseOutcome { NotDue, Pauses, AlreadyPaused, TripEnding, NeedsTimeControl, NeedsTimeControlOnExpeditions }

/// <summary>
/// What the mod does when the exposure bar hit a percentage, as opposed to how it
/// reads the bar.
/// </summary>
public static class WarningRules
{
    /// <summary>
    /// A bar cannot hold more than all of itself, so 100 is the most a percentage
    /// can mean.
    /// </summary>
    public const int MaxPercent = 100;

    /// <summary>Separators a hand-edited list may use, however it was typed.</summary>
    private static readonly char[] Separators = [',', ';', ' ', '，', '、'];

    /// <summary>
    /// Turns the settings text into the percentages the meter reads, or none when
    /// the text holds no number at all.
    /// </summary>
    /// <remarks>
    /// Entries that are not whole percentages from 1 to <see cref="MaxPercent"/> are
    /// dropped. Sorted and free of repeats.
    /// </remarks>
    public static IReadOnlyList<int> ParseThresholds(string text)
    {
        // Null, empty or blank text gives an empty list, so no warnings fire.
        if (string.IsNullOrWhiteSpace(text))
        {
            return [];
        }

        // Example: "25 50,50% 200 x" splits into 25, 50, 50, 200 and x. Here 200 and x (read as 0)
        // fall outside 1 to 100, and the repeated 50 goes, leaving [25, 50]. NumberStyles.Integer
        // allows a sign, so "-10" parses and is then dropped, while "12.5" fails to parse and
        // becomes 0.
        return text.Split(Separators, StringSplitOptions.RemoveEmptyEntries)
                   .Select(ParsePercent)
                   .Where(percent => percent is >= 1 and <= MaxPercent)
                   .Distinct()
                   .OrderBy(percent => percent)
                   .ToArray();
    }

    /// <summary>
    /// The pause percentage as the meter reads it: not less than nothing, and no
    /// higher than the bar.
    /// </summary>
    public static int ClampPauseAt(int percent) =>
        Math.Clamp(percent, 0, MaxPercent);

    /// <summary>How full the bar is, in percent, guarded against a bar that is not one.</summary>
    public static double Percent(double exposure, double maxExposure) =>
        maxExposure > 0 ? exposure / maxExposure * 100 : 0;

    /// <summary>
    /// The level the warnings have reached and what this reading adds to them, with
    /// <c>Reached</c> the highest level this reading just crossed, if any.
    /// </summary>
    /// <remarks>
    /// The first reading only sets the starting point and reports nothing; a reading
    /// that is not above the highest one so far reports nothing either.
    /// </remarks>
    public static WarningStep Next(WarningWatch watch, double percent, WarningLevels levels)
    {
        // With no earlier reading, this one becomes the baseline, so a bar already past a level
        // when watching starts gives no warning for that level.
        if (watch.HighestPercent is not { } highest)
        {
            return new WarningStep(new WarningWatch(percent), null, false);
        }

        // A reading equal to or below the highest so far keeps the old watch, so a bar that falls
        // and rises again warns only once it passes its previous peak.
        if (percent <= highest)
        {
            return new WarningStep(watch, null, false);
        }

        // A PauseAt of 0 never pauses. Example: highest 40, reading 62, thresholds [25, 50, 75],
        // PauseAt 60. The pause is due, 50 and 60 are newly crossed and Reached is 60, the larger
        // of the two; 50 is not reported on its own.
        bool pauses = levels.PauseAt > 0 && levels.PauseAt > highest && levels.PauseAt <= percent;
        int[] newlyReported = levels.Thresholds
                                    .Where(level => level > highest && level <= percent)
                                    .Concat(pauses ? new[] { levels.PauseAt } : Array.Empty<int>())
                                    .ToArray();
        var reached = newlyReported.Length == 0 ? (int?)null : newlyReported.Max();

        return new WarningStep(new WarningWatch(percent), reached, pauses);
    }

    /// <summary>
    /// What the pause decision does, as something both the patch and a tester sees it.
    /// </summary>
    public static PauseOutcome DecidePause(
        bool isDue,
        bool hasTimeControl,
        bool isTimeControlOnExpeditions,
        bool isPaused,
        bool isTripEnding) => (isDue, hasTimeControl, isPaused, isTripEnding, isTimeControlOnExpeditions) switch
        {
            (false,  _,     _,    _,     _)     => PauseOutcome.NotDue,
            (_,      _,     _,    true,  _)     => PauseOutcome.TripEnding,
            (_,      false, _,    _,     _)     => PauseOutcome.NeedsTimeControl,
            // Time Control is there, but the expedition speed control is off,
            // so the game could not be resumed.
            (_,      true,  _,    _,     false) => PauseOutcome.NeedsTimeControlOnExpeditions,
            (_,      true,  false, _,     _)     => PauseOutcome.Pauses,
            (_,      true,  true,  _,     _)     => PauseOutcome.AlreadyPaused,
        };

    /// <summary>One entry of the list as a whole percentage, or 0 when it is none.</summary>
    private static int ParsePercent(string part) =>
        int.TryParse(part.Trim().TrimEnd('%'), NumberStyles.Integer, CultureInfo.InvariantCulture, out var percent)
            ? percent
            : 0;
}
