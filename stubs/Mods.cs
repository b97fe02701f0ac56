/*
 * Stand-ins for the two mods Exposure talks to: Exiled's Toolkit (its LiveSettings) and Time
 * Control (its TimeControlOnExpeditions entry). Each is a plugin the host installs when named.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.IL2CPP;

namespace ExiledToolkit
{
    [BepInPlugin("com.dev.survivallog.exiledtoolkit", "Toolkit", "0.11.0")]
    public sealed class ToolkitPlugin : BasePlugin
    {
        public override void Load()
        {
        }
    }

    public static class LiveSettings
    {
        /// <summary>Applies now and again whenever one of the entries changes.</summary>
        public static void Watch(Action apply, ConfigEntryBase[] entries)
        {
            apply();
            foreach (var entry in entries)
                entry.SettingChanged += (_, _) => apply();
        }
    }
}

namespace TimeControl
{
    [BepInPlugin("com.dev.survivallog.timecontrol", "Time Control", "1.0.0")]
    public sealed class TimeControlPlugin : BasePlugin
    {
        public override void Load() =>
            Config.Bind("Expeditions", "TimeControlOnExpeditions", false,
                "Lets the speed buttons, pause included, work on expeditions.");
    }
}
