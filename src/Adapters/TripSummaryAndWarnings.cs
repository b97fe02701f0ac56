/*
 * Starts the warnings and the trip summary, then binds the options last, handing each its setter.
 */
using BepInEx.Unity.IL2CPP;
using HarmonyLib;

namespace Exposure.Adapters;

/// <summary>
/// Starts the exposure warnings and the trip summary, the two things that happen on
/// an expedition rather than around one, and binds their options.
/// </summary>
internal static class TripSummaryAndWarnings
{
    public static void Start(BasePlugin plugin, Harmony harmony, Action<string> log)
    {
        Warnings.Start(log);
        TripSummary.Start(plugin, harmony, log);

        WarningOptions.Bind(plugin.Config,
            Warnings.UseSettings,
            TripSummary.UseSummary,
            log);
    }
}
