// Stand-in for BepInEx 6 (IL2CPP), the loader that hosts the plug-in: its attributes and paths.
namespace BepInEx;

using System;
using System.IO;

[AttributeUsage(AttributeTargets.Class)]
public sealed class BepInPlugin : Attribute
{
    public BepInPlugin(string GUID, string Name, string Version) => (this.GUID, this.Name, this.Version) = (GUID, Name, Version);

    public string GUID { get; }
    public string Name { get; }
    public string Version { get; }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInDependency : Attribute
{
    public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

    /// <summary>
    /// This stub discards the GUID and flags, unlike BepInEx, which keeps them as properties of the
    /// attribute.
    /// </summary>
    public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
}

[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class BepInProcess : Attribute
{
    public BepInProcess(string ProcessName) { }
}

public static class Paths
{
    /// <summary>Stand-in: the BepInEx folder, which the example sets.</summary>
    public static string BepInExRootPath { get; set; } = "BepInEx";
    public static string PluginPath => Path.Combine(BepInExRootPath, "plugins");
    public static string ConfigPath => Path.Combine(BepInExRootPath, "config");
}
