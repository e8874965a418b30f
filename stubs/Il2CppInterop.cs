// Stand-in for Il2CppInterop, the bridge between managed code and the game's IL2CPP objects.
// Here a "native pointer" is a GC handle back to the managed object, so pointers round-trip.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Il2CppInterop.Runtime
{
    public static class Il2CppType
    {
        public static Type From(Type type) => type;
    }

    public static class IL2CPP
    {
        private static readonly Dictionary<object, IntPtr> Handles = new(ReferenceEqualityComparer.Instance);

        public static IntPtr PointerOf(object o)
        {
            if (!Handles.TryGetValue(o, out var ptr)) Handles[o] = ptr = GCHandle.ToIntPtr(GCHandle.Alloc(o));
            return ptr;
        }

        public static object ObjectAt(IntPtr ptr) => ptr == IntPtr.Zero ? null : GCHandle.FromIntPtr(ptr).Target;

        // A field's native handle, as generated classes keep in their NativeFieldInfoPtr_ fields.
        public static IntPtr GetIl2CppField(Type type, string name)
            => PointerOf(type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic));

        public static unsafe void il2cpp_field_get_value(IntPtr obj, IntPtr field, void* value)
            => Marshal.StructureToPtr(((FieldInfo)ObjectAt(field)).GetValue(ObjectAt(obj)), (IntPtr)value, false);
    }
}

namespace Il2CppInterop.Runtime.InteropTypes
{
    public class Il2CppObjectBase
    {
        public IntPtr Pointer => IL2CPP.PointerOf(this);

        public T TryCast<T>() where T : Il2CppObjectBase => this as T;
    }
}

namespace Il2CppInterop.Runtime.InteropTypes.Arrays
{
    // The game's arrays, as Il2CppInterop hands them to managed code.
    public sealed class Il2CppReferenceArray<T> : List<T> where T : class
    {
    }
}
