// Stand-in for BepInEx 6's IL2CPP plug-in base: its log, its .cfg file and its component manager.
namespace BepInEx.Unity.IL2CPP;

using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

public abstract class BasePlugin
{
    static GameObject _manager;

    protected BasePlugin()
    {
        var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
        Log = new ManualLogSource(info.Name);
        Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"), false);
    }

    public ManualLogSource Log { get; }
    public ConfigFile Config { get; }

    public abstract void Load();

    public virtual bool Unload() => false;

    /// <summary>Adds a component to BepInEx's hidden manager object.</summary>
    public T AddComponent<T>() where T : Component
    {
        if (_manager == null)
        {
            _manager = new GameObject("BepInEx_Manager") { hideFlags = HideFlags.HideAndDontSave };
            UnityEngine.Object.DontDestroyOnLoad(_manager);
        }
        return _manager.AddComponent<T>();
    }
}
