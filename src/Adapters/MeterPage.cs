/*
 * Puts exposure points, time to full and per-action costs on the game's web UI by running
 * JavaScript in its webview. On each feed tick it updates the reading, reinstalls the embedded
 * script every 5 seconds of its clock and pushes state every 0.5 seconds. Send skips JSON
 * identical to the last the page accepted, and Install clears that memory so a reloaded page is
 * filled again. A trip end resets the rate, the expedition pointer and the cost table, then sends
 * the empty state. Failures are logged once.
 */
using BepInEx.Configuration;
using Exposure.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using GameCore.HotUpdate.ReduxUI;
using Vuplex.WebView;

namespace Exposure.Adapters;

/// <summary>
/// The numbers under the exposure bar: the feed says "now", this puts it on the game's web UI.
///
/// <para>
/// A script embedded in this assembly is loaded into the page every few seconds, so a
/// page that was reloaded gets it back, and the reading, the time to full and the
/// per-action costs are sent to it twice a second, only when they changed.
/// </para>
/// </summary>
internal static partial class MeterPage
{
    /// <summary>
    /// Kept across ticks and reset at trip end; its PointsPerSecond is the pace that Push sends.
    /// </summary>
    private static readonly MeterRate Rate = new();

    private static Action<string> _log = _ => { };
    /// <summary>
    /// All three on until the watcher's first apply replaces it.
    /// </summary>
    private static MeterSettings _settings = new(true, true, true);

    /// <summary>
    /// _nextInstall and _nextPush start at 0, so the first tick that sees the clock at or past 0
    /// both installs and pushes.
    /// </summary>
    private static double _clock;
    private static double _nextInstall;
    private static double _nextPush;

    // Recognises the expedition it is on, so the read is the pace of this trip rather
    // than of whatever was open before.
    private static nint _manager;

    /// <summary>
    /// Read from ConfigManager on first use and kept until the trip ends; a null read stays null
    /// and is tried again on the next push.
    /// </summary>
    private static MeterCostTable? _costs;
    /// <summary>
    /// Cached after the first full read; a missing resource throws on every install, and OnTicked's
    /// handler catches it.
    /// </summary>
    private static string? _script;

    // What the page was last sent: an identical rewrite of the data is skipped, so the
    // script runs only when there is something to show.
    private static string _lastSent = "";

    /// <summary>
    /// Two flags, one for failed ticks and one for the webview rejecting a call, so each kind is
    /// logged once.
    /// </summary>
    private static bool _hasReportedFailure;
    private static bool _hasReportedRunFailure;

    private const float InstallSeconds = 5f;
    private const float PushSeconds = 0.5f;
    private const string ScriptResource = "Exposure.page.js";
    private const string Handle = "window.__slexposure";
    private const string Section = "Meter";

    public static void Start(ConfigFile config, Action<string> log)
    {
        _log = log;

        // Three switches, because a player who tracks exposure for a living may want
        // the pace and not the numbers, and one who does not may want the cost and
        // nothing else.
        var showNumbers = config.Bind(Section, "ShowNumbers", true,
            "Show the exposure bar's points as numbers, such as 62 / 100, in place of the percent.\n" +
            "在暴露值条上用数字显示当前点数，例如 62 / 100，代替百分比。");
        var showTimeToFull = config.Bind(Section, "ShowTimeToFull", true,
            "Under the exposure bar, show about how long until it is full at the current pace, in real time. " +
            "Hidden while the bar is not rising.\n" +
            "在暴露值条下方显示按当前速度大约多久后涨满（现实时间）。暴露值不上涨时不显示。");
        var showCosts = config.Bind(Section, "ShowCosts", true,
            "On an expedition, show how much exposure each search, open or pick up adds, " +
            "such as +25, on its button in the furniture menu.\n" +
            "探索时，在家具菜单的按钮上显示翻找、开启或拾取会增加多少暴露值，例如 +25。");

        // Builds all three switches into one record, so a push never mixes values from before and
        // after a change.
        OptionalLive.Watch(() =>
        {
            _settings = new MeterSettings(showNumbers.Value, showTimeToFull.Value, showCosts.Value);

            // The next tick rewrites the page and the costs with the new selection.
            _nextPush = 0;
        }, showNumbers, showTimeToFull, showCosts);

        ExposureFeed.Ticked += OnTicked;
        ExposureFeed.TripEnded += OnTripEnded;
    }

    private static void OnTicked(ExploreManager manager, float unscaledSeconds)
    {
        try
        {
            // Read runs every tick, before the timers, so a push sends a rate that includes this
            // tick.
            Read(manager, unscaledSeconds);

            // Install runs before Push: a reinstall clears _lastSent, so a push in the same tick
            // is not skipped as unchanged.
            if (_clock >= _nextInstall) { Install(); }
            if (_clock >= _nextPush) { Push(manager); }
        }
        catch (Exception ex)
        {
            ReportOnce(ex);
        }
    }

    private static void OnTripEnded()
    {
        try
        {
            // The pace of one trip means nothing on the next, which starts low.
            Rate.Reset();
            // Cleared so the next trip's manager does not match the old one.
            _manager = 0;

            // Dropped so the next trip reads the cost table again.
            _costs = null;

            // Goes through the same check as other sends, so it is skipped when the page already
            // shows the empty state.
            Send(MeterPageState.Empty);
        }
        catch (Exception ex) { ReportOnce(ex); }
    }

    private static void Install()
    {
        // Scheduled before running, so a script that throws is retried 5 seconds later, not on
        // every tick.
        _nextInstall = _clock + InstallSeconds;

        // Forgetting what was sent re-sends when there is something again, after an UI
        // reload has taken the page the script was in.
        if (Run(Script()))
        {
            _lastSent = "";
        }
    }

    private static void Push(ExploreManager manager)
    {
        _nextPush = _clock + PushSeconds;

        var settings = _settings;
        var reading = new MeterReading(manager._CurExposure_k__BackingField, manager.MaxExposure, Rate.PointsPerSecond);
        // With costs off nothing is read from the config and null is sent; a cost table that could
        // not be read also gives null.
        var costs = settings.ShowCosts ? CostTable()?.Preview(ExposureFeed.PreviewOneOff) : null;

        Send(MeterPageState.Json(settings, reading, costs, GameLanguage.IsChinese()));
    }

    private static MeterCostTable? CostTable() => _costs ??= MeterCostTable.Read(Existing<ConfigManager>());

    private static void Send(string json)
    {
        // Unchanged data is not written again.
        if (json == _lastSent)
        {
            return;
        }

        // The guard on the handle makes the call do nothing while the script is missing from the
        // page. Run still returns true then, so the JSON is remembered, and the next Install
        // clears it so it is sent again.
        if (Run(Handle + "&&" + Handle + ".set(" + json + ")"))
        {
            _lastSent = json;
        }
    }

    /// Whether the page took the call. False when the page is not there this time
    /// (between pages, or the loading screen) or the game rejected the call.
    private static bool Run(string javaScript)
    {
        // Any missing link in this chain, including an uncreated ReduxUISystem, counts as no page.
        var webView = Existing<ReduxUISystem>()?.GetWebUILayer()?.canvasWebViewPrefab?.WebView;
        if (webView == null)
        {
            return false;
        }

        try
        {
            // No callback is passed, so no result is read back; true means only that the call did
            // not throw.
            webView.ExecuteJavaScript(javaScript, null);
            return true;
        }
        catch (Exception ex)
        {
            // A page that stops taking calls is worth reporting once rather than every tick.
            if (!_hasReportedRunFailure)
            {
                _log($"could not show exposure numbers and costs on the game's pages (reported once): {ex.Message}");
            }
            _hasReportedRunFailure = true;
            return false;
        }
    }

    /// The singleton already made, or null: reading the Instance property would make
    /// one, which a plugin must not do on its own schedule.
    private static T? Existing<T>() where T : BaseSingleton<T>, new() =>
        BaseSingleton<T>.IsInstanceCreated ? BaseSingleton<T>.Instance : null;

    private static string Script()
    {
        if (_script != null) { return _script; }

        var assembly = typeof(MeterPage).Assembly;
        using var stream = assembly.GetManifestResourceStream(ScriptResource)
                           ?? throw new InvalidOperationException(ScriptResource + " is not embedded");
        using var reader = new StreamReader(stream);
        // Stored only after a complete read, so a failed read is tried again.
        return _script = reader.ReadToEnd();
    }

    private static void ReportOnce(Exception ex)
    {
        if (_hasReportedFailure)
        {
            return;
        }

        _hasReportedFailure = true;
        _log($"the exposure meter could not be updated, the game's meter is shown where it failed (reported once): {ex.Message}");
    }
}
