// Stand-in for Il2CppInterop's ClassInjector (registers managed types with the IL2CPP runtime): here a set of registered types.
using System;
using System.Collections.Generic;

namespace Il2CppInterop.Runtime.Injection
{
    public static class ClassInjector
    {
        private static readonly HashSet<Type> _registered = new HashSet<Type>();

        public static bool IsTypeRegisteredInIl2Cpp<T>() => _registered.Contains(typeof(T));

        /// <summary>
        /// Only records the type; nothing reaches an IL2CPP runtime.
        /// </summary>
        public static void RegisterTypeInIl2Cpp<T>() => _registered.Add(typeof(T));
    }
}
