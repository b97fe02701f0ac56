/*
 * Captures what an expedition brought home through a postfix on the method that saves the reward,
 * and passes a TripLoot to the callback given at Apply. The postfix reads the reward save's new
 * item stacks, each with its item's config price. On any failure it passes null and logs only the
 * first failure.
 */
using System.Collections.Generic;
using Exposure.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;

namespace Exposure.Adapters;

/// <summary>
/// Reads what an expedition brought home, at the moment the game saves it.
///
/// <para>
/// <c>ExploreManager.CalculateAndSaveReward</c> is where the game pays the whole
/// trip out; after it, the reward save holds this trip's new stacks.
/// </para>
/// </summary>
internal static class TripSummaryLoot
{
    private const string Method = nameof(ExploreManager.CalculateAndSaveReward);

    /// <summary>
    /// Receives whatever Read gives, null included; TripSummary stores it as the trip's loot.
    /// </summary>
    private static Action<TripLoot?> _capture = _ => { };
    private static Action<string> _log = _ => { };
    private static bool _hasReportedFailure;

    /// <summary>
    /// Patches the game itself. A postfix-only patch: the game's method is not
    /// changed, and nothing else of the mod changes if this cannot be patched (the
    /// trip summary then leaves out what the trip brought home).
    /// </summary>
    public static void Apply(Harmony harmony, Action<TripLoot?> capture, Action<string> log)
    {
        _capture = capture;
        _log = log;

        try
        {
            // A method name that is not found makes Patch throw, and the catch below logs it.
            harmony.Patch(AccessTools.Method(typeof(ExploreManager), Method),
                postfix: new HarmonyMethod(typeof(TripSummaryLoot), nameof(AfterRewardSaved)));
            log($"hooked {nameof(ExploreManager)}.{Method}");
        }
        catch (Exception ex)
        {
            log($"could not hook {nameof(ExploreManager)}.{Method}, the trip summary leaves out what " +
                $"was brought home: {ex.Message}");
        }
    }

    private static void AfterRewardSaved()
    {
        try
        {
            _capture(Read());
        }
        catch (Exception ex)
        {
            // Null is passed even on failure, so the summary shows no loot rather than an earlier
            // value.
            _capture(null);
            if (_hasReportedFailure)
            {
                return;
            }

            _hasReportedFailure = true;
            _log("could not read what the trip brought home, the trip summary leaves it out (logged once): " +
                 ex.Message);
        }
    }

    /// <summary>
    /// The trip's new stacks, each as its count and its unit price from the item
    /// config the game holds (0 when that is not known). Null when there is no reward
    /// save; nothing when there is no list of new stacks.
    /// </summary>
    private static TripLoot? Read()
    {
        // The singleton's existence is checked before Instance is read, so the hook never creates
        // a save manager.
        var save = BaseSingleton<GameSaveManager>.IsInstanceCreated
            ? BaseSingleton<GameSaveManager>.Instance?._gameSave_k__BackingField
            : null;
        var reward = save?._ExploreReward_k__BackingField;
        if (reward == null)
        {
            // Null means unknown, unlike Nothing, which means a save with no list of new stacks.
            return null;
        }

        var newItems = reward._NewItems_k__BackingField;
        if (newItems == null)
        {
            return TripLoot.Nothing;
        }

        // Without a ConfigManager every price is 0, but the counts are still kept.
        var config = BaseSingleton<ConfigManager>.IsInstanceCreated
            ? BaseSingleton<ConfigManager>.Instance
            : null;

        var stacks = new List<(int Count, int UnitPrice)>(newItems.Count);
        for (var i = 0; i < newItems.Count; i++)
        {
            var stack = newItems[i];
            // Null entries are skipped, so they add nothing to the count.
            if (stack != null)
            {
                // A stack of 3 of an item priced 40 gives (3, 40); when the item's config is null
                // it gives (3, 0).
                stacks.Add((stack._ItemCount_k__BackingField,
                    config?.Get_Config_Item(stack._ItemConfigId_k__BackingField)?.price ?? 0));
            }
        }

        return TripLoot.FromItems(stacks);
    }
}
