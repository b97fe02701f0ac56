/*
 * Hooks the start and end of an expedition and passes them to ExposurePatch. Initialize's postfix
 * hands over the new manager. The OnExploreEnd prefix and the world's OnDestroy prefix both end
 * the trip, the latter with no manager. Every failure is reported and swallowed, so the game's
 * method still runs.
 */
using GameCore.HotUpdate.Battle.Logic;
using HarmonyLib;

namespace Exposure.Adapters;

/// <summary>
/// Reports when an expedition starts and when it ends.
///
/// <para>
/// The warnings, the exposure meter and the trip summary all follow one expedition at
/// a time, so they have to know when one started and when it ended.
/// </para>
/// </summary>
internal static class TripPatch
{
    private static readonly FailureLog Failure = new("expedition start or end could not be read");

    public static void Apply(Harmony harmony)
    {
        // Only the Initialize overload that takes a save and a game mode is hooked.
        Hooks.Patch(harmony, typeof(ExploreManager), nameof(ExploreManager.Initialize), typeof(TripPatch),
            null, nameof(AfterInitialize),
            cause: "a new expedition is only noticed on its first update",
            new[] { typeof(GameCore.HotUpdate.GameSaveData), typeof(GameCore.HotUpdate.GameMode) });

        Hooks.Patch(harmony, typeof(ExploreManager), nameof(ExploreManager.OnExploreEnd), typeof(TripPatch),
            nameof(BeforeExploreEnd), cause: "the end of an expedition is not reported");

        // An expedition left by quitting never reaches OnExploreEnd, so the world being
        // destroyed ends it too.
        Hooks.Patch(harmony, typeof(BattleLogicWorld), nameof(BattleLogicWorld.OnDestroy), typeof(TripPatch),
            nameof(BeforeWorldDestroy), null, cause: "an expedition left by quitting is not reported as ended",
            System.Type.EmptyTypes);
    }

    private static void AfterInitialize(ExploreManager __instance)
    {
        try { ExposurePatch.UseManager(__instance); }
        catch (Exception ex) { Failure.Report(ex); }
    }

    private static void BeforeExploreEnd(ExploreManager __instance)
    {
        try
        {
            // An end the game has already processed is not reported again.
            if (__instance._hasEndProcessed) { return; }

            ExposurePatch.EndTrip(__instance);
        }
        catch (Exception ex) { Failure.Report(ex); }
    }

    private static void BeforeWorldDestroy()
    {
        // Null because this hook has no ExploreManager to pass.
        try { ExposurePatch.EndTrip(null); }
        catch (Exception ex) { Failure.Report(ex); }
    }
}
