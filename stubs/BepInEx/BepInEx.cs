/*
 * Stand-in for BepInEx 6's IL2CPP loader (BepInEx, BepInEx.Unity.IL2CPP): the plugin attributes,
 * BasePlugin and the chainloader that registers, creates and loads each plugin. Written from the
 * add-on's calls, not from BepInEx's source.
 */
using BepInEx.Configuration;
using BepInEx.Logging;
using Il2CppInterop.Runtime.InteropTypes;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }

    /// <summary>Recorded only: this loader loads plugins in the order it is given them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class BepInDependency(string guid, string minimumVersion) : Attribute
    {
        public string DependencyGUID { get; } = guid;
        public string MinimumVersion { get; } = minimumVersion;
    }

    public sealed class PluginInfo(BepInPlugin metadata, object instance)
    {
        public BepInPlugin Metadata { get; } = metadata;
        public object Instance { get; } = instance;
    }

    /// <summary>The folders BepInEx keeps under the game's folder, here the current one.</summary>
    public static class Paths
    {
        public static string BepInExRootPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx");
        public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        protected BasePlugin()
        {
            var metadata = Metadata(GetType());
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
            Log = Logger.CreateLogSource(metadata.Name);
        }

        public ConfigFile Config { get; }

        public ManualLogSource Log { get; }

        public abstract void Load();

        /// <summary>Creates the component through its pointer constructor, as Il2CppInterop does, and puts it in the frame loop.</summary>
        public T AddComponent<T>() where T : MonoBehaviour
        {
            var component = (T)Activator.CreateInstance(typeof(T), Il2CppObjectBase.NewPointer())!;
            FrameLoop.Add(component);
            return component;
        }

        internal static BepInPlugin Metadata(Type type) =>
            type.GetCustomAttributes(typeof(BepInPlugin), false).OfType<BepInPlugin>().FirstOrDefault()
            ?? throw new InvalidOperationException(type.Name + " has no BepInPlugin attribute");
    }

    public sealed class IL2CPPChainloader
    {
        public static IL2CPPChainloader Instance { get; } = new();

        /// <summary>The loaded plugins by GUID.</summary>
        public Dictionary<string, PluginInfo> Plugins { get; } = new();

        /// <summary>Registers the plugin by its GUID, creates it and calls its Load.</summary>
        public BasePlugin Load(Type pluginType)
        {
            var metadata = BasePlugin.Metadata(pluginType);
            var plugin = (BasePlugin)Activator.CreateInstance(pluginType)!;
            Plugins[metadata.GUID] = new PluginInfo(metadata, plugin);
            plugin.Load();
            return plugin;
        }
    }
}
