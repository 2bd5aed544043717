// Stand-in for Il2CppInterop and the IL2CPP build of mscorlib (Il2CppSystem), the interop types through which
// the game hands the mod its arrays, boxed values and lists; and for FishNet, the game's networking.
namespace Il2CppInterop.Runtime.InteropTypes.Arrays {
    public class Il2CppStructArray<T> where T : unmanaged {
        private readonly T[] items;

        public Il2CppStructArray(T[] items) => this.items = items;

        public int Length => items.Length;

        public T this[int index] {
            get => items[index];
            set => items[index] = value;
        }

        public static implicit operator Il2CppStructArray<T>(T[] items) => items == null ? null : new Il2CppStructArray<T>(items);
    }
}

namespace Il2CppSystem {
    public class Object {
        private readonly object boxed;

        public Object(object boxed) => this.boxed = boxed;

        public T Unbox<T>() where T : unmanaged => (T)boxed;
    }
}

namespace Il2CppSystem.Collections.Generic {
    public class List<T> : System.Collections.Generic.List<T> { }
}

namespace Il2CppFishNet {
    public static class InstanceFinder {
        /// <summary>True on the host, false on a client; set by the host's part.</summary>
        public static bool IsServer { get; set; }
    }
}
