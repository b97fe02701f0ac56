/*
 * Wraps the game's per-frame exposure update and its one-off AddExposure calls so the settings
 * replace the game's rates and amounts, then measures the real change in current exposure and
 * reports it to ExposureFeed. BeforeUpdate swaps in the settings' rates and records the exposure
 * before the frame in _frame; AfterUpdate restores the game's rates and flushes the frame.
 * BeforeAdd resizes a one-off and AfterAdd flushes it, moving the frame's baseline so no gain
 * counts twice. All state is static and shared by the hooks: UseManager resets it, and EndTrip
 * flushes what is pending.
 */
using Exposure.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;

namespace Exposure.Adapters;

/// <summary>
/// Scales the game's exposure by the settings, and reports each gain to the feed.
/// </summary>
internal static partial class ExposurePatch
{
    /// <summary>The bookkeeping of when a trip begins and ends.</summary>
    private static readonly TripTracker Trip = new();

    /// <summary>Each failure is written down once.</summary>
    private static readonly FailureLog ChangeFailure = new("exposure change failed, the game's exposure is used where it failed");
    /// <summary>
    /// Each FailureLog writes only its first failure, so a step that fails on every frame is logged
    /// once per kind of failure.
    /// </summary>
    private static readonly FailureLog FeedFailure = new("exposure feed failed, the meter and trip summary may miss some exposure");
    private static readonly FailureLog DayFailure = new("the game's day could not be read, the day ramp is left out of danger");

    /// <summary>The settings read where each exposure is changed.</summary>
    private static ExposureSettings _settings = new(1, true, 1);

    /// <summary>The trip's danger, used for every change during the trip.</summary>
    private static double _danger = 1;

    /// <summary>The part of a one-off the settings carried over to the next one.</summary>
    private static double _carried;

    /// <summary>Where the current trip is, once it has begun.</summary>
    private static TripPlace? _place;

    /// <summary>The manager whose exposure this is, so a new game is not mistaken for the one before.</summary>
    private static nint _tripManager;

    /// <summary>The exposure a frame had when its rates were altered.</summary>
    private static PendingFrame? _frame;

    /// <summary>The one-off exposure whose gain has not yet been measured.</summary>
    private static PendingOneOff? _oneOff;

    /// <summary>
    /// What the game was timed at this frame: whether the manager was active and what each
    /// of its rates came to, before the settings changed them.
    /// </summary>
    public struct Rates
    {
        /// <summary>Whether the manager was unlocked this frame.</summary>
        public bool IsUnlocked;

        /// <summary>Whether the manager's rates were altered to be restored afterwards.</summary>
        public bool IsSwapped;

        /// <summary>The rate exposure from ticking on, as the game set it.</summary>
        public float GameTime;

        /// <summary>The rate exposure from moving, as the game set it.</summary>
        public float GameRun;

        /// <summary>The rate exposure from ticking on, as the settings leave it for the game to build.</summary>
        public float SlowTime;

        /// <summary>The rate exposure from moving, as the settings leave it for the game to build.</summary>
        public float SlowRun;
    }

    /// <summary>One-off exposure and the exposure before it was added.</summary>
    private readonly record struct PendingOneOff(ExposureSource Source, float Before);

    /// <summary>Exposure gained this frame and how it was built, before the game clamps it.</summary>
    private struct PendingFrame
    {
        public float Before;
        public float TimeRate;
        public float RunRate;
        public bool IsRunning;
    }

    /// <summary>Sets the settings read where each exposure is changed.</summary>
    public static void UseSettings(ExposureSettings settings)
    {
        _settings = settings;
        // Danger is recomputed whenever settings change mid-trip; before a trip place is known it
        // is 1.
        _danger = _place is { } place ? settings.Danger.Multiplier(place.Day, place.MapId) : 1;
    }

    /// <summary>
    /// Hooks the game's exposure methods and installs the preview of one-off exposure.
    /// </summary>
    public static void Apply(Harmony harmony, Action<string> log)
    {
        Hooks.Log = log;

        // Harmony hands the prefix's Rates __state to the postfix of the same Update call. If
        // hooking fails, the log line carries the consequence text.
        Hooks.Patch(harmony,
            typeof(ExploreManager), nameof(ExploreManager.Update),
            typeof(ExposurePatch), nameof(BeforeUpdate), nameof(AfterUpdate),
            "time and running exposure keep the game's rate");

        Hooks.Patch(harmony,
            typeof(ExploreManager), nameof(ExploreManager.AddExposure),
            typeof(ExposurePatch), nameof(BeforeAdd), nameof(AfterAdd),
            "searching and looting keep the game's exposure");

        SourcePatch.Apply(harmony);
        TripPatch.Apply(harmony);

        // Installed after the hooks, this replaces the pass-through preview and reads the current
        // settings, carry and danger on each call.
        ExposureFeed.PreviewOneOff = Preview;
    }

    /// <summary>Begins a new trip's accounting where a new ExploreManager appears.</summary>
    public static void UseManager(ExploreManager manager)
    {
        // Ends whatever trip was under way before this manager.
        EndTrip(null);
        // EndTrip(null) may raise TripEnded for the previous trip but flushes nothing, as there is
        // no manager to measure. The pending frame and one-off are dropped just below instead.
        Trip.Reset();
        _tripManager = manager.Pointer;
        _place = null;
        _danger = 1;
        _frame = null;
        _oneOff = null;
    }

    /// <summary>
    /// Closes the exposure that belongs to the trip that is ending, once, however many
    /// paths see the game's result.
    /// </summary>
    public static void EndTrip(ExploreManager? manager)
    {
        if (manager is not null)
        {
            // The one-off is flushed first because it moves the frame's baseline. Flushing the
            // frame first would report the one-off's gain inside the frame's total as well.
            FlushOneOff(manager);
            FlushFrame(manager);
        }

        // TripEnded is raised only when Trip.TryEnd returns true, so several end paths raise it
        // once.
        if (Trip.TryEnd())
        {
            Notify(ExposureFeed.RaiseTripEnded);
        }
    }

    /// <summary>
    /// Only the resized value is used and _carried is not written, so a preview never changes what
    /// the next real one-off carries.
    /// </summary>
    private static int Preview(ExposureSource source, int value) =>
        _settings.OneOff(source, value, _carried, _danger).Item1;

    /// <summary>
    /// Swaps in the settings' rates for the frame, and notes the exposure before it.
    /// </summary>
    private static void BeforeUpdate(ExploreManager __instance, out Rates __state)
    {
        // With the default state, IsUnlocked and IsSwapped are false, so AfterUpdate does nothing
        // when the manager is locked or the prefix fails early.
        __state = default;

        try
        {
            if (__instance._IsLocked_k__BackingField)
            {
                return;
            }

            // Set before the swap, so AfterUpdate still flushes and reports the tick even if a
            // later step throws.
            __state.IsUnlocked = true;
            StartTripIfNew(__instance);

            __state.GameTime = __instance.TimeExposure;
            __state.GameRun = __instance.MoveExposure;
            __state.SlowTime = _settings.TimeRate(__state.GameTime, _danger);
            __state.SlowRun = _settings.RunRate(__state.GameRun, _danger);

            __instance.TimeExposure = __state.SlowTime;
            __instance.MoveExposure = __state.SlowRun;
            __state.IsSwapped = true;

            // Before is read after the swap but before the game's Update runs, so the measured
            // change covers exactly this frame.
            _frame = new PendingFrame
            {
                Before = __instance._CurExposure_k__BackingField,
                TimeRate = __state.SlowTime,
                RunRate = __state.SlowRun,
                IsRunning = __instance._IsRunning_k__BackingField,
            };
        }
        catch (Exception ex)
        {
            ChangeFailure.Report(ex);
        }
    }

    /// <summary>Puts the game's rates back and counts the frame.</summary>
    private static void AfterUpdate(ExploreManager __instance, Rates __state, float unscaledDeltaTime)
    {
        // The rates go back before the gain is measured or reported, so listeners see the manager
        // with the game's own rates.
        if (__state.IsSwapped)
        {
            RestoreRates(__instance, __state);
        }

        if (!__state.IsUnlocked)
        {
            return;
        }

        FlushFrame(__instance);

        // A failed report still leaves the game and the change intact.
        try
        {
            ExposureFeed.RaiseTicked(__instance, unscaledDeltaTime);
        }
        catch (Exception ex)
        {
            FeedFailure.Report(ex);
        }
    }

    /// <summary>
    /// Puts the rates the game set back where the game set them, leaving alone any change
    /// made to them while the frame ran so it is not thrown away.
    /// </summary>
    private static void RestoreRates(ExploreManager manager, Rates rates)
    {
        try
        {
            // The comparison is exact: a rate is put back only if it still holds the value written
            // in BeforeUpdate. Example: with a slow rate of 0.5 and a game rate of 1, if Update
            // left 0.5 it becomes 1 again. If the game wrote 2 during the frame, 2 stays.
            if (manager.TimeExposure == rates.SlowTime)
            {
                manager.TimeExposure = rates.GameTime;
            }

            if (manager.MoveExposure == rates.SlowRun)
            {
                manager.MoveExposure = rates.GameRun;
            }
        }
        catch (Exception ex)
        {
            ChangeFailure.Report(ex);
        }
    }

    /// <summary>Changes a one-off's size before it is added, and remembers it as one for the feed.</summary>
    private static void BeforeAdd(ExploreManager __instance, ref int value)
    {
        // OneOff returns the new size and the remainder carried to the next one-off, given the
        // carry so far and the trip's danger.
        var source = SourcePatch.Current;
        (value, _carried) = _settings.OneOff(source, value, _carried, _danger);

        try
        {
            // Before is read after resizing but before the game adds the value, so AfterAdd
            // measures what the game really added.
            _oneOff = new PendingOneOff(source, __instance._CurExposure_k__BackingField);
        }
        catch (Exception ex)
        {
            FeedFailure.Report(ex);
        }
    }

    /// <summary>Counts what the one-off added, so the report is neither doubled nor missed.</summary>
    private static void AfterAdd(ExploreManager __instance) => FlushOneOff(__instance);

    /// <summary>
    /// The game's day in force, or <see langword="null"/> when it cannot be read.
    /// </summary>
    private static int? ReadDay()
    {
        // Example: GetDay returning 0 reads as day 1. A missing world or time manager gives null
        // through the null-conditional chain.
        try
        {
            // The game counts days from 0.
            return BaseSingleton<BattleLogicWorld>.IsInstanceCreated
                ? BaseSingleton<BattleLogicWorld>.Instance?._GameTimeManager?.GetDay() + 1
                : null;
        }
        catch (Exception ex)
        {
            DayFailure.Report(ex);
            return null;
        }
    }

    /// <summary>Counts a one-off's own change, on its own rather than as part of a frame's.</summary>
    private static void FlushOneOff(ExploreManager manager)
    {
        if (_oneOff is not { } oneOff)
        {
            return;
        }

        // Cleared before measuring, so a throw below or a second call from EndTrip cannot report
        // the same one-off again.
        _oneOff = null;

        try
        {
            // The change can be zero or negative. Neither is reported, but both still shift the
            // frame's baseline.
            var change = manager._CurExposure_k__BackingField - oneOff.Before;

            // What the one-off gained or lost is part of what the frame's total already came to:
            // counting it into the frame as well would report it twice.
            if (_frame is { } frame)
            {
                // Example: the frame starts at 10, a one-off during it takes exposure from 10 to
                // 15, and the frame ends at 16. Before becomes 15, so 5 is reported for the
                // one-off and 1 for the frame's rates.
                frame.Before += change;
                _frame = frame;
            }

            if (change > 0)
            {
                Notify(oneOff.Source, change);
            }
        }
        catch (Exception ex)
        {
            FeedFailure.Report(ex);
        }
    }

    /// <summary>Counts the exposure a frame added, split in two where both rates paid it.</summary>
    private static void FlushFrame(ExploreManager manager)
    {
        if (_frame is not { } frame)
        {
            return;
        }

        // Cleared first, as in FlushOneOff, so the frame is counted once even when AfterUpdate and
        // EndTrip both reach it.
        _frame = null;

        try
        {
            // ExposureGains.SplitFrame divides the change between time and running using the
            // frame's rates and whether the manager was running. Each positive part is reported
            // under its own source.
            var change = manager._CurExposure_k__BackingField - frame.Before;
            (var fromTime, var fromRunning) = ExposureGains.SplitFrame(
                change, frame.TimeRate, frame.RunRate, frame.IsRunning);

            if (fromTime > 0)
            {
                Notify(ExposureSource.Time, fromTime);
            }

            if (fromRunning > 0)
            {
                Notify(ExposureSource.Running, fromRunning);
            }
        }
        catch (Exception ex)
        {
            FeedFailure.Report(ex);
        }
    }

    /// <summary>Reports a gain, guarding the patch against a listener's failure.</summary>
    private static void Notify(ExposureSource source, double amount)
    {
        try
        {
            ExposureFeed.RaiseGained(source, amount);
        }
        catch (Exception ex)
        {
            FeedFailure.Report(ex);
        }
    }

    private static void Notify(Action raise)
    {
        try
        {
            raise();
        }
        catch (Exception ex)
        {
            FeedFailure.Report(ex);
        }
    }

    /// <summary>Where on the map a trip is, read when it begins: a day and a map.</summary>
    /// <param name="Day">The day in force, or <see langword="null"/> when the game's day cannot be read.</param>
    /// <param name="MapId">The zone being explored.</param>
    private readonly record struct TripPlace(int? Day, int MapId);
}
