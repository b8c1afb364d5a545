/*
 * Plain stand-in for the BepInEx 6 IL2CPP loader: the plug-in attribute, the plug-in base class that
 * the loader creates and whose Load it calls, and the log source that writes to the console.
 */
using System.Reflection;
using BepInEx.Logging;
using Il2CppInterop.Runtime.Injection;
using UnityEngine;

namespace BepInEx
{
    /// <summary>Marks the class the loader creates; its name names the plug-in's log source.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin(string guid, string name, string version) : Attribute
    {
        public string GUID { get; } = guid;
        public string Name { get; } = name;
        public string Version { get; } = version;
    }
}

namespace BepInEx.Unity.IL2CPP
{
    public abstract class BasePlugin
    {
        /// <summary>The loader's own object, which survives scene loads and holds added behaviours.</summary>
        private static GameObject _manager;

        public ManualLogSource Log { get; }

        protected BasePlugin() => Log = new ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>()!.Name);

        public abstract void Load();

        public T AddComponent<T>() where T : Component
        {
            _manager ??= new GameObject("BepInEx_Manager") { hideFlags = HideFlags.HideAndDontSave };
            return _manager.AddComponent<T>();
        }
    }
}

namespace BepInEx.Logging
{
    public sealed class ManualLogSource(string sourceName)
    {
        public string SourceName { get; } = sourceName;

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}
