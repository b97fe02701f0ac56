/*
 * Stand-in for UnityEngine: MonoBehaviour, Time, and the frame loop that advances the unscaled
 * clock and calls each added component's Update, as the engine does every frame.
 */
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

namespace UnityEngine
{
    public class MonoBehaviour(nint pointer) : Il2CppObjectBase(pointer);

    public static class Time
    {
        /// <summary>Real seconds since the game started, whatever the time scale.</summary>
        public static float unscaledTime { get; internal set; }

        /// <summary>How fast the game's clock runs: 0 is paused, 1 the game's speed.</summary>
        public static float timeScale { get; set; } = 1;
    }

    /// <summary>The engine's player loop, as far as the components added to it need.</summary>
    public static class FrameLoop
    {
        private static readonly List<(MonoBehaviour Component, MethodInfo? Update)> Components = new();

        public static void Add(MonoBehaviour component) =>
            Components.Add((component, component.GetType().GetMethod("Update",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)));

        /// <summary>One frame: the clock moves on by these real seconds, then each component updates.</summary>
        public static void Frame(float unscaledSeconds)
        {
            Time.unscaledTime += unscaledSeconds;
            foreach (var (component, update) in Components)
                update?.Invoke(component, null);
        }
    }
}
