/*
 * Stand-in for Il2CppInterop and the game's Il2CppSystem types: plain .NET objects, each with a
 * pointer of its own, and Il2Cpp collections over .NET's.
 */
namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _lastPointer;

        public Il2CppObjectBase() : this(NewPointer())
        {
        }

        public Il2CppObjectBase(nint pointer) => Pointer = pointer;

        /// <summary>Where the object lives in the game's memory; here, a number no other object has.</summary>
        public nint Pointer { get; }

        public T? TryCast<T>() where T : Il2CppObjectBase => this as T;

        public static nint NewPointer() => (nint)Interlocked.Increment(ref _lastPointer);
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Il2CppSystem.Type Of<T>() => new(typeof(T));
    }
}

namespace Il2CppSystem
{
    /// <summary>A type object; two of the same type are equal.</summary>
    public sealed record Type(System.Type ManagedType);
}

namespace Il2CppSystem.Collections.Generic
{
    public class Dictionary<TKey, TValue> : System.Collections.Generic.Dictionary<TKey, TValue> where TKey : notnull;

    public class List<T> : System.Collections.Generic.List<T>;
}
