/*
 * Checks the exposure bar at most every quarter second of real time during a trip and reacts to
 * each newly reached threshold. WarningRules.Next takes the watch state, the current percent and
 * the levels, and returns the next state, the percent reached if any, and whether a pause is due.
 * The pause runs before the log line so that its outcome can be logged and shown. Each step is
 * guarded so one failure does not stop the rest, and only the first failure is logged.
 */
using Exposure.Core;
using GameCore.HotUpdate.Battle.Logic;

namespace Exposure.Adapters;

/// <summary>
/// Warns once per trip when exposure first reaches each chosen percent of the bar:
/// a log line always, and a notice, the game's alarm and a pause as the options say.
/// </summary>
internal static class Warnings
{
    private const float CheckSeconds = 0.25f;
    private const string ToastKey = "exposure.warning";

    /// <summary>
    /// No percents, no notice and no sound until the options watcher calls UseSettings.
    /// </summary>
    private static WarningSettings _settings = new(new WarningLevels(Array.Empty<int>(), 0), false, false);
    private static WarningWatch _watch = WarningWatch.Start;
    private static float _sinceCheck = CheckSeconds;
    private static Action<string> _log = _ => { };
    private static bool _hasReportedFailure;

    public static void Start(Action<string> log)
    {
        _log = log;

        ExposureFeed.TripStarted += OnTripStarted;
        ExposureFeed.Ticked += OnTicked;
    }

    /// Applied while watching, so the options dialog changes it right away.
    public static void UseSettings(WarningSettings settings) => _settings = settings;

    private static void OnTripStarted()
    {
        // Every percent warns again on a new trip, and the first tick checks at once.
        _watch = WarningWatch.Start;
        _sinceCheck = CheckSeconds;
    }

    private static void OnTicked(ExploreManager manager, float unscaledSeconds)
    {
        // At 60 frames a second each tick adds about 0.0167, so a check runs about every 15 ticks.
        _sinceCheck += unscaledSeconds;
        if (_sinceCheck < CheckSeconds)
        {
            return;
        }

        // Reset to zero rather than reduced by 0.25, so the extra time of a slow frame is dropped.
        _sinceCheck = 0f;
        Attempt("read the exposure bar", () => Check(manager));
    }

    private static void Check(ExploreManager manager)
    {
        // Read once, so a settings change during the check cannot mix old and new values.
        var settings = _settings;
        var (current, max) = WarningsGame.ReadBar(manager);

        var step = WarningRules.Next(_watch, WarningRules.Percent(current, max), settings.Levels);
        // Stored before any reaction, so a reached percent is not reported again even when the
        // steps below fail.
        _watch = step.Watch;
        if (step.ReachedAt is not { } percent)
        {
            return;
        }

        var outcome = PauseOutcome.NotDue;
        if (step.IsPauseDue)
        {
            // If the pause throws, the outcome stays NotDue and the log and notice go on with it.
            Attempt("pause the game", () => outcome = WarningsGame.Pause(manager));
        }

        _log(WarningText.LogLine(percent, current, max, outcome));

        if (settings.IsSoundOn)
        {
            Attempt("play the exposure alarm", () => WarningsGame.PlayAlarm(manager));
        }

        if (settings.IsToastOn)
        {
            ShowToast(percent, outcome);
        }
    }

    private static void ShowToast(int percent, PauseOutcome outcome)
    {
        var isChinese = GameLanguage.IsChinese();
        WarningsToast.Show(WarningText.Title(percent, isChinese), WarningText.Body(outcome, isChinese),
            isWarning: true, ToastKey, _log);
    }

    private static void Attempt(string what, Action step)
    {
        try
        {
            step();
        }
        catch (Exception ex)
        {
            // One flag for every step: after the first failure of any kind, later failures are
            // silent.
            if (_hasReportedFailure)
            {
                return;
            }

            _hasReportedFailure = true;
            _log($"warning could not {what}, logged once: {ex.Message}");
        }
    }
}
