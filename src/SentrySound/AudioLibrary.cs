namespace SentrySound;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using BepInEx.Logging;
using SentrySound.Core;
using UnityEngine;

/// <summary>
/// The folder's MP3 and WAV tracks. Their facts are read once in the background; samples are kept
/// as clips only for the tracks that playback wants next, decoded in the background and turned into
/// AudioClips on the main thread.
/// </summary>
internal sealed class AudioLibrary : IDisposable
{
    readonly ManualLogSource _log;
    readonly Task<List<(string Path, TrackInfo Info)>> _scan;
    readonly Dictionary<int, Task<DecodedTrack>> _decoding = new();
    readonly Dictionary<int, AudioClip> _clips = new();
    List<string> _paths;
    int _current = -1;
    int _next = -1;
    bool _disposed;

    /// <summary>Lists the folder's tracks in name order and starts reading them in the background.</summary>
    public AudioLibrary(string folder, ManualLogSource log)
    {
        _log = log;
        bool exists = Directory.Exists(folder);
        string[] files = exists
            ? Directory.GetFiles(folder).Where(IsAudioFile).OrderBy(Path.GetFileName, StringComparer.OrdinalIgnoreCase).ToArray()
            : Array.Empty<string>();
        if (!exists) log.LogWarning($"Audio folder '{folder}' does not exist; nothing will play.");
        else if (files.Length == 0) log.LogWarning($"Audio folder '{folder}' holds no MP3 or WAV files; nothing will play.");
        _scan = Task.Run(() => Scan(files));
    }

    /// <summary>Gets whether the tracks are known.</summary>
    public bool Ready => Tracks != null;

    /// <summary>Gets the playlist's tracks once <see cref="Ready"/>.</summary>
    public IReadOnlyList<TrackInfo> Tracks { get; private set; }

    /// <summary>Runs on the main thread: publishes the scan, makes clips of decoded tracks and releases unwanted ones.</summary>
    public void Tick()
    {
        if (_disposed) return;
        if (Tracks == null && _scan.IsCompleted)
        {
            _paths = _scan.Result.Select(track => track.Path).ToList();
            Tracks = _scan.Result.Select(track => track.Info).ToList();
            _log.LogInfo($"Audio library ready: {Tracks.Count} track(s).");
        }

        foreach (int index in _decoding.Keys.ToList())
        {
            Task<DecodedTrack> task = _decoding[index];
            if (!Wanted(index)) _decoding.Remove(index);
            else if (task.IsFaulted)
            {
                _log.LogError($"Could not decode '{_paths[index]}': {task.Exception?.GetBaseException().Message}");
                _decoding[index] = Task.FromResult<DecodedTrack>(null!);
            }
            else if (task.IsCompletedSuccessfully && task.Result != null)
            {
                _decoding.Remove(index);
                DecodedTrack track = task.Result;
                AudioClip clip = AudioClip.Create(track.Info.Name, track.Samples.Length, 1, track.Info.Rate, false);
                clip.SetData(track.Samples, 0);
                _clips[index] = clip;
            }
        }

        foreach (int index in _clips.Keys.Where(index => !Wanted(index)).ToList())
        {
            UnityEngine.Object.Destroy(_clips[index]);
            _clips.Remove(index);
        }
    }

    /// <summary>Keeps clips only for the current and the next playlist track (-1: none), decoding missing ones in the background.</summary>
    public void EnsureTracks(int current, int next)
    {
        _current = current;
        _next = next;
        if (Tracks == null) return;
        foreach (int index in new[] { current, next })
        {
            if (index < 0 || index >= Tracks.Count || _clips.ContainsKey(index) || _decoding.ContainsKey(index)) continue;
            string path = _paths[index];
            _decoding[index] = Task.Run(() => TrackDecoder.Decode(path));
        }
    }

    /// <summary>Gets the clip of a playlist track, or null while it is not decoded.</summary>
    public AudioClip GetClip(int index) => _clips.TryGetValue(index, out AudioClip clip) ? clip : null;

    /// <summary>Destroys every clip.</summary>
    public void Dispose()
    {
        _disposed = true;
        foreach (AudioClip clip in _clips.Values) UnityEngine.Object.Destroy(clip);
        _clips.Clear();
        _decoding.Clear();
    }

    bool Wanted(int index) => index == _current || index == _next;

    static bool IsAudioFile(string path) => Path.GetExtension(path).ToLowerInvariant() is ".mp3" or ".wav";

    List<(string Path, TrackInfo Info)> Scan(string[] files)
    {
        var tracks = new List<(string, TrackInfo)>();
        foreach (string file in files)
        {
            if (_disposed) break;
            try
            {
                TrackInfo info = TrackDecoder.Decode(file).Info;
                _log.LogInfo($"Track {tracks.Count}: {info.Name} ({info.Duration:0.0}s).");
                tracks.Add((file, info));
            }
            catch (Exception ex)
            {
                _log.LogError($"Skipping '{file}': {ex.Message}");
            }
        }
        return tracks;
    }
}
