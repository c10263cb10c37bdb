// Stand-in for MelonLoader 0.6 (the mod loader): its attributes, MelonMod, MelonLogger (to the console) and MelonPreferences (in memory; saving the file is the loader's work).
using System;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        /// <summary>
        /// Name, version and author are discarded in this stub; MelonLoader's attribute keeps them
        /// as properties.
        /// </summary>
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
        }

        public Type SystemType { get; }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer, string name) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegisterTypeInIl2CppAttribute : Attribute { }

    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
    }

    public static class MelonLogger
    {
        public static void Msg(string text) => Console.WriteLine(text);
        public static void Error(string text) => Console.WriteLine(text);
    }

    public static class MelonPreferences
    {
        public static MelonPreferences_Category CreateCategory(string identifier) => new MelonPreferences_Category();
    }

    public class MelonPreferences_Category
    {
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue) => new MelonPreferences_Entry<T> { Value = defaultValue };
    }

    public class MelonPreferences_Entry<T>
    {
        public T Value { get; set; }
    }
}
