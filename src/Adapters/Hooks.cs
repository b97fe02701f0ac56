/*
 * Places Harmony hooks by method name and writes one log line per target, saying either that it
 * was hooked or why it was not. The caller's consequence text is included, so the log explains
 * what a missing hook leaves undone.
 */
using Exposure.Core;
using HarmonyLib;

namespace Exposure.Adapters;

/// <summary>Places the mod's instrumentation on the game's methods, and says so.</summary>
internal static class Hooks
{
    /// <summary>How every hook reports, set once the game there to write it down is known.</summary>
    public static Action<string> Log { get; set; } = _ => { };

    /// <summary>
    /// Places hooks on a method, found by name, and logs whether it worked.
    /// </summary>
    /// <param name="parameters">Which overload to hook, when the name is shared.</param>
    /// <param name="cause">
    /// What goes wrong without these hooks, said the way the log says the rest of it.
    /// </param>
    /// <param name="restore">The finalizer to place, if any: it runs however the hooked call ends.</param>
    public static void Patch(
        Harmony harmony,
        Type target,
        string method,
        Type patches,
        string? prefix,
        string? postfix = null,
        string cause = "",
        Type[]? parameters = null,
        string? restore = null)
    {
        try
        {
            // DeclaredMethod looks only at methods declared on target itself, not inherited ones.
            // A null result becomes an exception, so it is logged like any other failure.
            var original = AccessTools.DeclaredMethod(target, method, parameters)
                        ?? throw new MissingMethodException(target.Name, method);

            harmony.Patch(original,
                prefix: prefix is null ? null : new HarmonyMethod(patches, prefix),
                postfix: postfix is null ? null : new HarmonyMethod(patches, postfix),
                finalizer: restore is null ? null : new HarmonyMethod(patches, restore));

            Log($"hooked {target.Name}.{method}");
        }
        catch (Exception ex)
        {
            // Example: "could not hook ExploreManager.Update, time and running exposure keep the
            // game's rate: " followed by the exception message.
            Log($"{HookFailure.Prefix} {target.Name}.{method}, {cause}: {ex.Message}");
        }
    }
}
