/*
 * Runs an apply callback on every change of the bound config entries when the Toolkit plugin is
 * loaded and supports it, and runs it once otherwise. Watch checks BepInEx's loaded plugins for
 * the Toolkit's GUID and tries LiveSettings through a method that is never inlined. When the
 * Toolkit is absent, or its load fails, apply runs once inside a guard.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;
using BepInEx.Logging;

namespace Exposure.Adapters;

/// <summary>
/// Applies each saved setting the moment its value changes, through the Toolkit's
/// <c>LiveSettings</c> when the Toolkit is installed, and once at start when it is not.
///
/// The Toolkit's own methods are reached only through <see cref="WatchWithToolkit"/>:
/// the JIT resolves a method's references only when it is first called, so a Toolkit
/// too old to have the Live API throws a <see cref="TypeLoadException"/> from that call,
/// which is caught and leaves the settings applying at start instead of failing the plugin.
/// </summary>
internal static class OptionalLive
{
    /// <summary>
    /// Compared with the GUIDs of the plugins BepInEx's IL2CPP chainloader has loaded.
    /// </summary>
    public const string ToolkitGuid = "com.dev.survivallog.exiledtoolkit";
    public const string ToolkitVersion = ">=0.11.0";

    public static bool IsToolkitInstalled =>
        IL2CPPChainloader.Instance.Plugins.ContainsKey(ToolkitGuid);

    /// <summary>
    /// Lazy, so no log source is created until something is written.
    /// </summary>
    private static readonly Lazy<ManualLogSource> Log =
        new(() => BepInEx.Logging.Logger.CreateLogSource(typeof(OptionalLive).Assembly.GetName().Name ?? "Settings"));

    /// <summary>
    /// The typed form reads the entry's current value on each apply.
    /// </summary>
    public static void Watch<T>(ConfigEntry<T> entry, Action<T> apply) =>
        Watch(() => apply(entry.Value), entry);

    public static void Watch(Action apply, params ConfigEntryBase[] entries)
    {
        // The installed check comes first, so without the Toolkit none of its types are touched.
        if (IsToolkitInstalled && TryWatchWithToolkit(apply, entries))
        {
            return;
        }

        // Without live watching, a change made while the game runs is not applied; only the value
        // at start is.
        ApplyOnce(apply);
    }

    /// Watches through the Toolkit, or says it could not when an old Toolkit's
    /// assembly is loaded against a call whose body has to load it: the reference is
    /// resolved then, late and lazily, so a missing member throws here and not when
    /// the plugin or any class of it is loaded.
    private static bool TryWatchWithToolkit(Action apply, ConfigEntryBase[] entries)
    {
        try
        {
            WatchWithToolkit(apply, entries);
            return true;
        }
        catch (Exception ex) when (ex is TypeLoadException or
                                       MissingMethodException or
                                       FileNotFoundException or
                                       FileLoadException)
        {
            Log.Value.LogWarning(
                $"Exiled's Toolkit is older than 0.4.0, so settings are read once at start: {ex.Message}");
            // False sends Watch on to apply once.
            return false;
        }
    }

    // Its own method so the NoInlining keeps the ExiledToolkit reference behind a
    // call the JIT resolves only when it happens (an inlined body resolves its
    // references when the caller is jitted instead, which is too early to catch).
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void WatchWithToolkit(Action apply, ConfigEntryBase[] entries) =>
        ExiledToolkit.LiveSettings.Watch(apply, entries);

    private static void ApplyOnce(Action apply)
    {
        try
        {
            // A throwing apply is logged and not passed on, so one bad setting does not stop the
            // plugin from starting.
            apply();
        }
        catch (Exception ex)
        {
            Log.Value.LogError($"could not apply a setting: {ex}");
        }
    }
}
