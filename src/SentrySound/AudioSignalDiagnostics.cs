namespace SentrySound;

using System;
using BepInEx.Logging;
using UnityEngine;

/// <summary>Measures what Unity outputs, to tell silence in the game from silence in the mix.</summary>
internal static class AudioSignalDiagnostics
{
    /// <summary>Logs the RMS and peak of a source's output data, or of the listener's master output when source is null.</summary>
    public static void Output(ManualLogSource log, AudioSource source, string label)
    {
        var data = new float[1024];
        if (source == null) AudioListener.GetOutputData(data, 0);
        else source.GetOutputData(data, 0);
        double sum = 0;
        float peak = 0;
        foreach (float sample in data)
        {
            sum += sample * sample;
            peak = Math.Max(peak, Math.Abs(sample));
        }
        log?.LogInfo($"Audio signal {label}: rms={Math.Sqrt(sum / data.Length):0.0000}; peak={peak:0.0000}.");
    }
}
