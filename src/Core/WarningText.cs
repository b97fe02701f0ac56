/*
 * Supplies the toast wording in Chinese or English and the English log lines for each
 * PauseOutcome. Body gives null for outcomes that need no explanation. Both Body and LogPause
 * throw on an outcome value they have no text for, so a new PauseOutcome needs an entry in each.
 */
namespace Exposure.Core;

/// <summary>
/// The sentences the mod reports in, by the language the player set the game to,
/// and the sentences it writes to its log.
/// </summary>
public static class WarningText
{
    /// <summary>The name the mod's toasts are sent under.</summary>
    public const string Source = "Exposure";

    /// <summary>The toast title for a level the bar hit.</summary>
    public static string Title(int percent, bool isChinese) =>
        isChinese ? $"暴露值已达 {percent}%" : $"Exposure at {percent}%";

    /// <summary>
    /// What the player is told about the pause, or <see langword="null"/> when there
    /// is nothing to tell.
    /// </summary>
    public static string? Body(PauseOutcome outcome, bool isChinese) => outcome switch
    {
        PauseOutcome.Pauses => isChinese
            ? "游戏已暂停。点击速度按钮或按暂停键继续。"
            : "Game paused. Press a speed button or the pause key to carry on.",
        PauseOutcome.NeedsTimeControl => isChinese
            ? "未暂停：探索时暂停需要安装 Time Control。"
            : "Not paused: pausing on expeditions needs Time Control.",
        PauseOutcome.NeedsTimeControlOnExpeditions => isChinese
            ? "未暂停：请在 Time Control 中开启 TimeControlOnExpeditions。"
            : "Not paused: turn on TimeControlOnExpeditions in Time Control.",
        PauseOutcome.NotDue or PauseOutcome.AlreadyPaused or PauseOutcome.TripEnding => null,
        _ => throw new ArgumentOutOfRangeException(nameof(outcome), outcome, "a pause outcome with no text"),
    };

    /// <summary>The log line for a milestone, which stays in English like the rest of the log.</summary>
    public static string LogLine(int percent, double exposure, double maxExposure,
        PauseOutcome outcome) => FormattableString.Invariant(
        $"exposure reached {percent}% of the bar ({exposure:0.#} of {maxExposure:0.#}){LogPause(outcome)}");

    /// <summary>
    /// Appended to the log line after the bar reading, and NotDue adds nothing. Example:
    /// LogLine(50, 60, 120, Pauses) gives "exposure reached 50% of the bar (60 of 120), paused the
    /// game". Invariant formatting keeps the decimal point a dot in every locale, with at most one
    /// decimal shown.
    /// </summary>
    private static string LogPause(PauseOutcome outcome) => outcome switch
    {
        PauseOutcome.NotDue => "",
        PauseOutcome.Pauses => ", paused the game",
        PauseOutcome.AlreadyPaused => ", the game was already paused",
        PauseOutcome.TripEnding => ", not paused as the trip is ending",
        PauseOutcome.NeedsTimeControl =>
            ", not paused: Time Control is not installed, and without it the game cannot be resumed on an expedition",
        PauseOutcome.NeedsTimeControlOnExpeditions =>
            ", not paused: Time Control's TimeControlOnExpeditions is off, so it could not be resumed",
        _ => throw new ArgumentOutOfRangeException(nameof(outcome), outcome, "a pause outcome with no log text"),
    };
}
