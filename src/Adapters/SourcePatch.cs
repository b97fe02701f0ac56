/*
 * Tags each reward payout with the source of the exposure it adds, so points can be credited to a
 * search or a pickup. Three Harmony prefixes each save both static fields into __state and then
 * set them, and the same Restore puts the saved values back when the hooked call ends. A search
 * sets the source from its effect config id. A furniture reward only records its action id. A
 * reward set combines its own id with whatever furniture action id is recorded at that moment.
 * Readers get the result through Current.
 */
using Exposure.Core;
using GameCore.HotUpdate;
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;
using Il2CppInterop.Runtime;
using Il2CppSystem.Collections.Generic;

namespace Exposure.Adapters;

/// Sets the "what is adding exposure right now" marker and clears it again around the
/// three places rewards are paid: a scene effect (a search), a furniture reward
/// (opening a cabinet), and a reward set (picking something up off the ground).
internal static class SourcePatch
{
    /// <summary>
    /// Shared by both guarded prefixes, and each of them falls back to Other or to no action id
    /// before it reports.
    /// </summary>
    private static readonly FailureLog Failure = new("exposure source could not be read, it counts as other");

    /// <summary>
    /// Null outside any hooked call, which Current reads as Other.
    /// </summary>
    private static ExposureSource? _source;

    /// <summary>
    /// Written only by the furniture reward prefix and read only by the reward set prefix, so it
    /// never sets the source by itself.
    /// </summary>
    private static int? _furnitureActionId;

    /// The marker would be wrong if nothing ever cleared it, so it is saved before each
    /// hooked call and restored after it, whatever way out the call takes.
    public struct Saved
    {
        public ExposureSource? Source;
        public int? FurnitureActionId;
    }

    /// The source of the exposure being added now, or <see cref="ExposureSource.Other"/>
    /// when none is known: anything the game adds that we do not recognise still counts,
    /// it just is not said to come from anywhere in particular.
    public static ExposureSource Current => _source ?? ExposureSource.Other;

    public static void Apply(Harmony harmony)
    {
        // Every hook pairs its prefix with Restore, so when one hooked call runs inside another,
        // the inner marker is undone on exit and the outer one is back.
        Hooks.Patch(harmony, typeof(AE_AddExploreByConfig), "Run",
            typeof(SourcePatch), nameof(BeforeEffect), cause: "its exposure uses the loot setting",
            restore: nameof(Restore));
        Hooks.Patch(harmony, typeof(ActionManager), "TryExecuteFurnitureFuncReward",
            typeof(SourcePatch), nameof(BeforeFurnitureReward), cause: "its exposure uses the loot setting",
            restore: nameof(Restore));
        Hooks.Patch(harmony, typeof(RewardSetManager), "ExecuteRewardSet", typeof(SourcePatch),
            nameof(BeforeRewardSet), cause: "its exposure uses the loot setting", restore: nameof(Restore));
    }

    private static void BeforeEffect(EffectBtArgs args, out Saved __state)
    {
        // Saved before anything else, so Restore has the outer values even when the read below
        // throws.
        __state = Save();
        try
        {
            var id = EffectId(args);
            _source = id.HasValue ? ExposureSources.ForEffect(id.Value) : ExposureSource.Other;
        }
        catch (Exception ex)
        {
            _source = ExposureSource.Other;
            Failure.Report(ex);
        }
    }

    private static void BeforeFurnitureReward(AgentAction action, out Saved __state)
    {
        __state = Save();
        try
        {
            // A null action leaves the id null, so a reward set paid under it gets no furniture
            // action id.
            _furnitureActionId = action?._ActionId_k__BackingField;
        }
        catch (Exception ex)
        {
            _furnitureActionId = null;
            Failure.Report(ex);
        }
    }

    private static void BeforeRewardSet(int rewardSetId, out Saved __state)
    {
        __state = Save();
        // With no furniture reward in progress the id passed is null; inside one it is that
        // reward's action id.
        _source = ExposureSources.ForRewardSet(rewardSetId, _furnitureActionId);
    }

    private static void Restore(Saved __state)
    {
        _source = __state.Source;
        _furnitureActionId = __state.FurnitureActionId;
    }

    private static Saved Save() => new() { Source = _source, FurnitureActionId = _furnitureActionId };

    /// The id the scene effect was configured with, which is what <see cref="ExposureSources"/>
    /// maps. Null when the config or the id is not there, so the caller falls back on
    /// <see cref="ExposureSource.Other"/>.
    private static int? EffectId(EffectBtArgs args)
    {
        if (args?.ChildArgsMap is not { } children) { return null; }
        // The map's keys are Il2Cpp type objects, and the effect's config args are stored under
        // the type of EffectConfigArgs.
        var key = Il2CppType.Of<EffectConfigArgs>();
        // Checked first because indexing a missing key throws, which would turn a search with no
        // config into a reported failure.
        if (!children.ContainsKey(key)) { return null; }

        var config = children[key];
        // TryCast gives null for an object of another type, and the pattern also rejects a null
        // Config; both cases return null.
        if (config?.TryCast<EffectConfigArgs>() is not { Config: { } effect })
        {
            return null;
        }

        return effect._ID_k__BackingField;
    }
}
