/*
 * Plain stand-in for Il2CppInterop: the base of every wrapped object (its native pointer and
 * TryCast), the runtime's type handles, and the injector that registers the plug-in's own types.
 */
namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        private static long _last;

        /// <summary>The native object; unique per object.</summary>
        public IntPtr Pointer { get; }

        public Il2CppObjectBase() : this(NewPointer()) { }
        public Il2CppObjectBase(IntPtr pointer) => Pointer = pointer;

        internal static IntPtr NewPointer() => (IntPtr)Interlocked.Increment(ref _last);

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        /// <summary>The runtime's handle of T; here the managed type stands for it.</summary>
        public static Type Of<T>() => typeof(T);
    }
}

namespace Il2CppInterop.Runtime.Injection
{
    using Il2CppInterop.Runtime.InteropTypes;

    public static class ClassInjector
    {
        private static readonly HashSet<Type> _registered = [];

        public static void RegisterTypeInIl2Cpp<T>() where T : Il2CppObjectBase => _registered.Add(typeof(T));

        /// <summary>Creates an injected type's object around a new native pointer, as the runtime does;
        /// a type that was never registered does not exist there.</summary>
        internal static object Create(Type type) => _registered.Contains(type)
            ? Activator.CreateInstance(type, Il2CppObjectBase.NewPointer())!
            : throw new InvalidOperationException($"{type.Name} is not registered in Il2Cpp");
    }
}
