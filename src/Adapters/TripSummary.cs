/*
 * Collects one expedition's exposure by source and what it brought home, then writes a log line
 * and, when the option is on, shows a notice once home. Feed events drive it: TripStarted starts
 * the tally and clears the loot and any wait, Gained adds to the tally, and TripEnded closes the
 * tally and starts a SummaryWait. TripSummaryTicker then calls Check, which asks TripTallyDelivery
 * for the next wait and action given whether home is ready, and Carry shows the summary, gives up
 * or keeps waiting.
 */
using BepInEx.Unity.IL2CPP;
using Exposure.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

namespace Exposure.Adapters;

/// <summary>
/// Watches one expedition, writes a summary of it to the log once home, and shows a
/// notice too when the trip summary option is on, all without changing the game.
///
/// <para>
/// The feed already reports every point of exposure with its source, so the
/// tally only adds up what it hears, started and ended with the expedition.
/// CalculateAndSaveReward is where the game pays the trip out and the reward save
/// still holds what came home, so what was brought home is read there, and the
/// summary is shown only once home.
/// </para>
/// </summary>
internal static class TripSummary
{
    private const string ToastKey = "exposure.trip";

    /// <summary>
    /// Lives as long as the plugin; Start and End mark off each trip.
    /// </summary>
    private static readonly TripTally Tally = new();

    // The switch is applied while watching, the way the warnings' are.
    private static bool _isSummaryOn = true;

    private static Action<string> _log = _ => { };

    /// <summary>
    /// Set by the reward-save hook, null when it could not be read; cleared at each trip start.
    /// </summary>
    private static TripLoot? _loot;
    /// <summary>
    /// Set only at the end of a watched trip; Check replaces it with whatever the delivery step
    /// returns.
    /// </summary>
    private static SummaryWait? _wait;
    private static bool _hasReportedFailure;

    /// <summary>
    /// Watches the expeditions and supplies what the summary adds.
    ///
    /// <para>
    /// The wait for home is ticked by <see cref="TripSummaryTicker"/>, which outlives
    /// the scene changes between the expedition and home.
    /// </para>
    /// </summary>
    public static void Start(BasePlugin plugin, Harmony harmony, Action<string> log)
    {
        _log = log;

        ExposureFeed.TripStarted += OnTripStarted;
        ExposureFeed.Gained += Tally.Add;
        ExposureFeed.TripEnded += OnTripEnded;

        TripSummaryLoot.Apply(harmony, loot => _loot = loot, log);

        plugin.AddComponent<TripSummaryTicker>();
    }

    /// Applied while watching, so the options dialog changes it right away.
    public static void UseSummary(bool isOn) => _isSummaryOn = isOn;

    /// Runs while the notice is waiting, from the ticker, so it still runs across the
    /// scene change between the expedition and home.
    public static void Check(float now)
    {
        if (_wait is not { } wait)
        {
            return;
        }

        var action = DeliveryAction.None;
        try
        {
            // The step's Wait replaces the stored one, so what Next returns decides whether later
            // checks do anything.
            var step = TripTallyDelivery.Next(wait, now, IsHomeReady());
            _wait = step.Wait;
            action = step.Action;
            Carry(step.Action);
        }
        catch (Exception ex)
        {
            // Dropped so a failing delivery is not retried every half second.
            _wait = null;
            ReportOnce($"could not show the trip summary, logged once: {ex.Message}");

            // The log is promised regardless of whether the notice could be shown, so
            // the trip is written before the delivery gives up, unless Show wrote it already.
            if (action != DeliveryAction.Show)
            {
                _log(TripTallyText.LogLine(Tally, _loot));
            }
        }
    }

    private static void OnTripStarted()
    {
        // A notice can still be waiting for home when the next trip begins.
        if (_wait != null)
        {
            // The summary that was never shown is logged before Tally.Start resets the tally,
            // after which its numbers are gone.
            _log(TripTallyText.LogLine(Tally, _loot) + " (not shown: another expedition started first)");
        }

        Tally.Start();
        _loot = null;
        _wait = null;
    }

    private static void OnTripEnded()
    {
        // Only a trip that was watched from its start is summed and shown.
        if (!Tally.IsCollecting)
        {
            return;
        }

        Tally.End();
        // Unscaled time, the same clock the ticker passes to Check, so the wait is measured in
        // real seconds even when the game clock stops.
        _wait = new SummaryWait(Time.unscaledTime);
    }

    private static void Carry(DeliveryAction action)
    {
        switch (action)
        {
            case DeliveryAction.Show:
                Deliver();
                break;
            case DeliveryAction.GiveUp:
                // Logged in place of the notice, so the trip still appears in the log.
                _log(TripTallyText.LogLine(Tally, _loot)
                     + " (not shown: home did not load within 300 seconds)");
                break;
            // Placed above None, which does not change which arm matches.
            default:
                throw new ArgumentOutOfRangeException(nameof(action), action,
                    "a delivery action with no handling");
            case DeliveryAction.None:
                break;
        }
    }

    private static void Deliver()
    {
        _log(TripTallyText.LogLine(Tally, _loot));

        if (!_isSummaryOn)
        {
            // The option can be turned off between the trip ending and home (the
            // watcher reads it live); the log is written either way.
            return;
        }

        var isChinese = GameLanguage.IsChinese();
        WarningsToast.Show(TripTallyText.Title(isChinese), TripTallyText.Body(Tally, _loot, isChinese),
            isWarning: false, ToastKey, _log);
    }

    /// Home is ready once the world exists outside an expedition and its game time has
    /// started.
    private static bool IsHomeReady()
    {
        // Checked first, because reading Instance on a singleton that was never created would
        // create one.
        if (!BaseSingleton<BattleLogicWorld>.IsInstanceCreated)
        {
            return false;
        }

        var world = BaseSingleton<BattleLogicWorld>.Instance;
        // Battle mode counts as still being on the expedition, so the summary waits until the
        // world is in another mode.
        if (world == null || world.GameModeKey == GameMode.Battle)
        {
            return false;
        }

        var time = world._GameTimeManager;
        // A null time manager counts as not ready.
        return time is { IsGameStart: true };
    }

    private static void ReportOnce(string message)
    {
        if (_hasReportedFailure)
        {
            return;
        }

        _hasReportedFailure = true;
        _log(message);
    }
}
