// Stand-in for BepInEx 6's logging: a source writes `[Level:Source] message` lines to the console.
namespace BepInEx.Logging;

using System;

public sealed class ManualLogSource
{
    public ManualLogSource(string sourceName) => SourceName = sourceName;

    public string SourceName { get; }

    public void LogInfo(object data) => Write("Info", data);
    public void LogWarning(object data) => Write("Warning", data);
    public void LogError(object data) => Write("Error", data);

    void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
}
