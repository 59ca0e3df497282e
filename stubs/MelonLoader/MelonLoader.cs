// Plain stand-in for MelonLoader: the mod base class with its callbacks, the logger, the assembly attributes
// and the folders. The launcher plays MelonLoader's part and calls the callbacks in MelonLoader's order.
using System;

namespace MelonLoader
{
    /// <summary>
    /// Imitates MelonLoader's mod base class, logger, attributes and folders. Unlike MelonLoader,
    /// the logger prints bare console lines with no time or mod name, MelonInfoAttribute drops
    /// downloadLink, and the folder paths start empty.
    /// </summary>
    public abstract class MelonMod
    {
        public virtual void OnEarlyInitializeMelon() { }
        public virtual void OnInitializeMelon() { }
        public virtual void OnLateInitializeMelon() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnGUI() { }
        public virtual void OnApplicationQuit() { }
    }

    public static class MelonLogger
    {
        public static void Msg(string txt) => Console.WriteLine(txt);
        public static void Warning(string txt) => Console.WriteLine("[Warning] " + txt);
        public static void Error(string txt) => Console.WriteLine("[Error] " + txt);
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author, string downloadLink = null)
        {
            SystemType = type; Name = name; Version = version; Author = author;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class MelonGameAttribute : Attribute
    {
        public string Developer { get; }
        public string Name { get; }

        public MelonGameAttribute(string developer = null, string name = null) { Developer = developer; Name = name; }
    }
}

namespace MelonLoader.Utils
{
    public static class MelonEnvironment
    {
        public static string GameRootDirectory { get; set; } = "";
        public static string ModsDirectory { get; set; } = "";
        public static string UserDataDirectory { get; set; } = "";
    }
}
