/*
 * What the warnings ask of the game: the bar's reading, its exposure alarm, and a pause through
 * Time Control's clock when Time Control can resume it on an expedition.
 */
using BepInEx.Unity.IL2CPP;
using Exposure.Core;
using GameCore.HotUpdate.Battle.Logic;
using UnityEngine;

namespace Exposure.Adapters;

internal static class WarningsGame
{
    private const string TimeControlGuid = "com.dev.survivallog.timecontrol";
    private const string OnExpeditionsKey = "TimeControlOnExpeditions";

    public static (double Current, double Max) ReadBar(ExploreManager manager) =>
        (manager._CurExposure_k__BackingField, manager.MaxExposure);

    public static void PlayAlarm(ExploreManager manager) => manager.PlayExposureAlarm();

    /// <summary>Pauses the game when that can be undone, and says what happened.</summary>
    public static PauseOutcome Pause(ExploreManager manager)
    {
        var plugins = IL2CPPChainloader.Instance.Plugins;
        var hasTimeControl = plugins.TryGetValue(TimeControlGuid, out var timeControl);
        var outcome = WarningRules.DecidePause(isDue: true, hasTimeControl,
            isTimeControlOnExpeditions: hasTimeControl && IsOnExpeditions(timeControl!.Instance),
            isPaused: Time.timeScale == 0, isTripEnding: manager._hasEndProcessed);

        if (outcome == PauseOutcome.Pauses)
        {
            Time.timeScale = 0;
        }

        return outcome;
    }

    /// <summary>Time Control's own switch for its speed buttons on expeditions, wherever it keeps it.</summary>
    private static bool IsOnExpeditions(object plugin) =>
        plugin is BasePlugin { Config: var config }
        && config.Keys.FirstOrDefault(key => key.Key == OnExpeditionsKey) is { } definition
        && config[definition].BoxedValue is true;
}
