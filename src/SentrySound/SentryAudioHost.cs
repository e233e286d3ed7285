/*
 * Plays one synchronized playlist through a positional AudioSource per deployed sentry. Initialize
 * creates the library loader and the session sync. Each Update ticks both, hands the loaded tracks
 * to the sync once, asks the shared playlist which track and offset should be playing, and
 * restarts any speaker that is on the wrong track, stopped, or drifted. LateUpdate places each
 * speaker around the active listener to match the sentry's camera-relative direction and sets its
 * volume from distance. Speakers are keyed by sentry instance ID: Attach adds them, while Detach,
 * RemoveDestroyedSentries and Shutdown destroy them.
 */
namespace SentrySound;

using System;
using System.Collections.Generic;
using BepInEx.Logging;
using GameData;
using Il2CppInterop.Runtime.Attributes;
using SentrySound.Core;
using UnityEngine;
using BepInEx;
using SentrySound.Config;

/// <summary>Owns all playback so sentries do not compete for Unity's pooled native audio sources.</summary>
internal sealed class SentryAudioHost : MonoBehaviour
{
    /// <summary>Gets the instance whose Unity lifetime is currently valid.</summary>
    public static SentryAudioHost Instance { get; private set; }

    AudioLibrary _library;
    SessionSync _sync;
    /// <summary>
    /// Set once the library's tracks have been passed to the sync, so SetLibrary runs only a single
    /// time.
    /// </summary>
    bool _libraryRegistered;
    /// <summary>
    /// Expected offset in seconds within the current track, recomputed every Update; StartSpeaker
    /// seeks to it and the drift check compares against it.
    /// </summary>
    double _trackPosition;
    float _nextDriftCheck;
    /// <summary>
    /// Stopwatch time in seconds at the start of the previous Update; it is zero before the first
    /// frame, so no gap is reported then.
    /// </summary>
    double _lastFrameStart;
    double _lastUpdateMs;
    double _lastLateUpdateMs;
    double _nextGapLog;
    /// <summary>
    /// Keyed by the sentry GameObject's instance ID.
    /// </summary>
    readonly Dictionary<int, Speaker> _speakers = new();
    SentrySoundSettings _settings;
    ManualLogSource _log;
    AudioClip _clip;
    LocalAudioListener _listener;
    /// <summary>
    /// Attach arms two diagnostic passes; the first runs about a second later and the next two
    /// seconds after that.
    /// </summary>
    float _nextDiagnostic;
    int _diagnosticsRemaining;
    double _previousDspTime;
    bool _updateErrorReported;
    bool _updateLoopReported;
    bool _shutdown;
    VolumePanel _panel;
    bool _panelErrorReported;
    /// <summary>
    /// Playlist track currently loaded into the speakers, or -1 when nothing is playing; together
    /// with _clip it decides when the speakers must restart.
    /// </summary>
    int _trackIndex = -1;

    /// <summary>
    /// Pointer constructor used by the IL2CPP interop layer to wrap the native component.
    /// </summary>
    public SentryAudioHost(IntPtr pointer) : base(pointer) { }

    /// <summary>Stores host state; Unity file and speaker work is intentionally deferred.</summary>
    [HideFromIl2Cpp]
    public void Initialize(SentrySoundSettings settings, ManualLogSource log)
    {
        // Instance is set before the Enabled check, so the spawn patch can still reach this host;
        // Attach then returns early while audio is disabled.
        Instance = this;
        _settings = settings;
        _panel = new VolumePanel(settings);
        _log = log;
        _listener = new LocalAudioListener(log);
        // When disabled, _sync and _library stay null, and the null-conditional calls in Update do
        // nothing.
        if (!settings.Enabled.Value) { log.LogInfo("Audio is disabled in configuration."); return; }

        _sync = new SessionSync(log);
        string audioPath = ResolveAudioPath(settings.AudioFolder.Value);
        log.LogInfo($"Audio folder resolved to '{audioPath}'.");
        _library = new AudioLibrary(audioPath, log);
        log.LogInfo("Preparing MP3/WAV playlist asynchronously; sentry audio waits until the library and host session are ready.");
    }

    /// <summary>Creates a positional speaker for a sentry.</summary>
    [HideFromIl2Cpp]
    public void Attach(GameObject sentry)
    {
        if (_settings == null || !_settings.Enabled.Value || sentry == null) return;
        int key = sentry.GetInstanceID();
        // A repeated spawn callback for the same sentry is ignored.
        if (_speakers.ContainsKey(key)) return;

        // Parented under the host, so the speaker objects go away with the host; HideAndDontSave
        // keeps them out of the hierarchy and scene saves.
        var child = new GameObject($"SentrySound.Speaker.{key}");
        child.hideFlags = HideFlags.HideAndDontSave;
        child.transform.SetParent(transform, false);
        var source = child.AddComponent<AudioSource>();
        source.playOnAwake = false;
        source.loop = false;
        // The source is always placed one unit from the listener, inside minDistance, so loudness
        // is controlled through source.volume; volume starts at 0 until RefreshSpatialSpeakers
        // computes it.
        source.spatialBlend = 1f;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.dopplerLevel = 0f;
        source.minDistance = 2f;
        source.maxDistance = 3f;
        source.volume = 0f;

        _speakers.Add(key, new Speaker(sentry, source));
        _listener?.Refresh(true, true);
        // Positioning happens before StartSpeaker, so a newly started source already has its
        // computed volume and placement.
        RefreshSpatialSpeakers();
        // This does nothing while no clip is loaded; RefreshPlaylist starts the source later
        // because it is not playing.
        StartSpeaker(source);
        _diagnosticsRemaining = 2;
        _nextDiagnostic = Time.unscaledTime + 1f;
        _previousDspTime = AudioSettings.dspTime;
        _log?.LogInfo($"Attached positional speaker to sentry {key}.");
    }

    /// <summary>Removes the speaker owned by a destroyed sentry.</summary>
    [HideFromIl2Cpp]
    public void Detach(GameObject sentry)
    {
        if (sentry == null || !_speakers.Remove(sentry.GetInstanceID(), out Speaker speaker)) return;
        _panel?.CloseForTarget(sentry);
        if (speaker.Source != null) { speaker.Source.Stop(); Destroy(speaker.Source.gameObject); }
        if (_speakers.Count == 0) _listener?.Refresh(false, false);
        _log?.LogInfo($"Removed positional speaker from sentry {sentry.GetInstanceID()}.");
    }

    /// <summary>Releases all speaker child objects. Safe to call more than once.</summary>
    [HideFromIl2Cpp]
    public void Shutdown()
    {
        // This guard makes an explicit Shutdown followed by OnDestroy harmless.
        if (_shutdown) return;
        _shutdown = true;
        _panel?.Shutdown();
        foreach (Speaker speaker in _speakers.Values)
        {
            if (speaker.Source != null) { speaker.Source.Stop(); Destroy(speaker.Source.gameObject); }
        }
        _speakers.Clear();
        _listener?.Dispose();
        _listener = null;

        _sync?.Dispose();
        _library?.Dispose();
        _clip = null;
        // Only clears Instance if it still points here, so a newer host is left registered.
        if (ReferenceEquals(Instance, this)) Instance = null;
    }

    void Update()
    {
        if (_shutdown || _settings == null) return;
        System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();
        double now = (double)System.Diagnostics.Stopwatch.GetTimestamp() / System.Diagnostics.Stopwatch.Frequency;
        // Warns when more than 0.25 s passes between Update starts, at most once every 2 seconds.
        if (_lastFrameStart > 0 && now - _lastFrameStart > 0.25 && now >= _nextGapLog)
        {
            _nextGapLog = now + 2;
            _log?.LogWarning($"Frame gap={(now - _lastFrameStart) * 1000:0}ms; previous SentrySound Update={_lastUpdateMs:0.00}ms; LateUpdate={_lastLateUpdateMs:0.00}ms; state={GameStateManager.CurrentStateName}. Gap alone does not identify the cause.");
        }
        _lastFrameStart = now;

        try
        {
            if (!_updateLoopReported)
            {
                _updateLoopReported = true;
                _log?.LogInfo("Audio host update loop active. Deploy a sentry to start positional playback.");
            }

            // The order matters: the library advances, its tracks are registered once it is ready,
            // then the sync ticks, so RefreshPlaylist reads this frame's session state.
            _library?.Tick();
            if (!_libraryRegistered && (_library?.Ready ?? false))
            {
                _sync?.SetLibrary(_library.Tracks);
                _libraryRegistered = true;
            }

            _sync?.Tick();

            RefreshPlaylist();
            _panel?.Tick(FindPanelTarget);
            RemoveDestroyedSentries();
            LogPlaybackDiagnostics();
        }
        catch (Exception ex)
        {
            // An exception closes the panel and is logged only the first time, but Update keeps
            // running on later frames.
            _panel?.Close();
            if (!_updateErrorReported) _log?.LogError($"Audio update failed: {ex}");
            _updateErrorReported = true;
        }
        finally
        {
            _lastUpdateMs = timer.Elapsed.TotalMilliseconds;
            if (_lastUpdateMs > 15) _log?.LogWarning($"Performance: SentrySound Update={_lastUpdateMs:0.00}ms.");
        }
    }

    void LateUpdate()
    {
        if (_shutdown) return;
        System.Diagnostics.Stopwatch timer = System.Diagnostics.Stopwatch.StartNew();
        try
        {
            _listener?.Refresh(_speakers.Count > 0, false);
            // Unity evaluates the AudioListener during LateUpdate. Deriving
            // every source from the complete camera state here prevents the
            // visible new orientation and the receiver's position from using
            // different frames.
            RefreshSpatialSpeakers();
        }
        catch (Exception ex) { if (!_updateErrorReported) _log?.LogError($"Audio listener update failed: {ex}"); _updateErrorReported = true; }
        finally
        {
            _lastLateUpdateMs = timer.Elapsed.TotalMilliseconds;
            if (_lastLateUpdateMs > 15) _log?.LogWarning($"Performance: SentrySound LateUpdate={_lastLateUpdateMs:0.00}ms.");
        }
    }

    void OnDestroy()
    {
        if (!_shutdown) _log?.LogWarning("Audio host destroyed unexpectedly. Automatic speaker updates are no longer available on this host.");
        Shutdown();
    }

    void OnGUI()
    {
        if (_shutdown || _panelErrorReported) return;
        try { _panel?.Draw(); }
        catch (Exception ex)
        {
            _panelErrorReported = true;
            _panel?.Close();
            _log?.LogError($"Volume panel rendering failed: {ex}");
        }
    }

    GameObject FindPanelTarget()
    {
        // Picks the sentry within 4 m closest to the centre of view, requiring a cosine above 0.8
        // (about 37 degrees); each hit raises the bar, so the most centred target wins.
        if (_panelErrorReported || !Player.PlayerManager.HasLocalPlayerAgent()) return null;
        Player.LocalPlayerAgent player = Player.PlayerManager.GetLocalPlayerAgent()?.TryCast<Player.LocalPlayerAgent>();
        FPSCamera camera = player != null ? player.FPSCamera : null;
        if (camera == null) return null;

        GameObject best = null;
        const float LookCosine = 0.8f;
        const float LookRange = 4f;
        float cosine = LookCosine;
        Vector3 look = camera.Rotation * Vector3.forward;
        foreach (Speaker speaker in _speakers.Values)
        {
            if (speaker.Target == null) continue;
            Vector3 offset = speaker.Target.transform.position - camera.Position;
            // A sentry exactly at the camera normalises to a zero vector, gives a dot of 0, and is
            // skipped.
            if (offset.magnitude > LookRange) continue;
            float candidate = Vector3.Dot(look, offset.normalized);
            if (candidate <= cosine) continue;
            best = speaker.Target;
            cosine = candidate;
        }
        return best;
    }

    void RefreshPlaylist()
    {
        // With no playlist or library, the speakers are stopped and the state is reset only once,
        // while _trackIndex is still set.
        if (_sync?.Playlist == null || _library == null)
        {
            _library?.EnsureTracks(-1, -1);
            if (_trackIndex >= 0)
            {
                foreach (Speaker speaker in _speakers.Values) if (speaker.Source != null) speaker.Source.Stop();
                _trackIndex = -1;
                _clip = null;
                _panel?.Close();
            }
            return;
        }
        (int playlistTrack, double offset) = _sync.Playlist.Locate(_sync.Elapsed);
        // The current track and the one after it are both passed, so the library can have the next
        // clip ready.
        _library.EnsureTracks(playlistTrack, _sync.Playlist.NextIndex(playlistTrack));
        _trackPosition = offset;
        AudioClip candidate = _library.GetClip(playlistTrack);
        // The clip is not available yet, so the speakers go silent and the reset to -1 forces a
        // restart once it arrives.
        if (candidate == null)
        {
            if (_trackIndex >= 0)
            {
                foreach (Speaker speaker in _speakers.Values) if (speaker.Source != null) speaker.Source.Stop();
            }
            _trackIndex = -1;
            _clip = null;
            return;
        }

        // This is also true when the same index yields a different clip object, so a reloaded clip
        // is picked up.
        bool newTrack = _trackIndex != playlistTrack || !ReferenceEquals(_clip, candidate);
        if (newTrack)
        {
            _trackIndex = playlistTrack;
            _clip = candidate;
            _log?.LogInfo($"Now playing: {_library.Tracks[_trackIndex].Name}; offset={_trackPosition:0.000}s.");
        }

        // Every 2 seconds, each speaker's position is compared with the expected offset. For
        // example, 441000 samples at 44100 Hz is 10.0 s against an expected 10.3 s; the 0.3 s gap
        // exceeds 0.2, so the speaker restarts.
        bool checkDrift = Time.unscaledTime >= _nextDriftCheck;
        if (checkDrift) _nextDriftCheck = Time.unscaledTime + 2f;
        foreach (Speaker speaker in _speakers.Values)
        {
            AudioSource source = speaker.Source;
            if (source == null) continue;
            if (newTrack || !source.isPlaying ||
                (checkDrift && _clip != null && Math.Abs(source.timeSamples / (double)_clip.frequency - _trackPosition) > 0.2))
            {
                StartSpeaker(source);
            }
        }
    }

    void StartSpeaker(AudioSource source)
    {
        if (_clip == null || source == null) return;
        source.clip = _clip;
        // For example, 12.5 s at 48000 Hz gives sample 600000, clamped to the last sample; Max(0,
        // ...) keeps the bound valid for a zero-sample clip.
        int sample = Math.Clamp((int)Math.Floor(_trackPosition * _clip.frequency), 0, Math.Max(0, _clip.samples - 1));
        source.timeSamples = sample;
        source.Play();
    }

    void LogPlaybackDiagnostics()
    {
        if (_diagnosticsRemaining <= 0 || Time.unscaledTime < _nextDiagnostic) return;
        _diagnosticsRemaining--;
        _nextDiagnostic = Time.unscaledTime + 2f;
        AudioListener activeListener = _listener?.Active;
        double now = AudioSettings.dspTime;
        _log?.LogInfo($"Audio diagnostics: listener={(activeListener != null ? activeListener.gameObject.name : "NONE")}; listenerVolume={AudioListener.volume:0.00}; paused={AudioListener.pause}; dspAdvance={now - _previousDspTime:0.000}s; outputRate={AudioSettings.outputSampleRate}; clipAlive={_clip != null}.");
        _previousDspTime = now;
        AudioSignalDiagnostics.Output(_log, null, "Unity listener master");

        foreach (KeyValuePair<int, Speaker> item in _speakers)
        {
            AudioSource source = item.Value.Source;
            if (source == null) continue;
            AudioSignalDiagnostics.Output(_log, source, $"sentry {item.Key}");
            // Speakers sit one unit from the listener, so this should read about 1 m, or -1 when
            // no listener is active.
            float mappedDistance = activeListener != null ? Vector3.Distance(source.transform.position, activeListener.transform.position) : -1f;
            _log?.LogInfo($"Speaker {item.Key}: playing={source.isPlaying}; active={source.isActiveAndEnabled}; sample={source.timeSamples}; volume={source.volume:0.00}; mute={source.mute}; cameraDistance={item.Value.CameraDistance:0.0}m; mappedDistance={mappedDistance:0.0}m; rolloff={source.rolloffMode}.");
        }
    }

    void RemoveDestroyedSentries()
    {
        if (_speakers.Count == 0) return;
        List<int> destroyed = null;
        foreach (KeyValuePair<int, Speaker> item in _speakers)
        {
            // Unity's null comparison also catches destroyed objects; keys are collected first
            // because the dictionary cannot change while it is enumerated.
            if (item.Value.Target == null || item.Value.Source == null)
            {
                destroyed ??= new List<int>();
                destroyed.Add(item.Key);
            }
        }
        if (destroyed == null) return;
        foreach (int key in destroyed)
        {
            AudioSource source = _speakers[key].Source;
            if (source != null) { source.Stop(); Destroy(source.gameObject); }
            _speakers.Remove(key);
        }
    }

    /// <summary>
    /// Places each speaker one unit from the active listener in the sentry's
    /// camera-relative direction and derives its volume from the camera-frame
    /// distance.
    /// </summary>
    void RefreshSpatialSpeakers()
    {
        if (_settings == null || _speakers.Count == 0) return;
        float userVolume = _settings.Volume.Value;
        AudioListener listener = _listener?.Active;
        Player.LocalPlayerAgent player = Player.PlayerManager.HasLocalPlayerAgent()
            ? Player.PlayerManager.GetLocalPlayerAgent()?.TryCast<Player.LocalPlayerAgent>()
            : null;
        FPSCamera camera = player != null ? player.FPSCamera : null;
        foreach (Speaker speaker in _speakers.Values)
        {
            AudioSource source = speaker.Source;
            if (source == null) continue;
            // With no target, camera, or enabled listener, the speaker is silenced and its
            // distance is marked -1.
            if (speaker.Target == null || camera == null || listener == null || !listener.isActiveAndEnabled)
            {
                source.volume = 0f;
                speaker.CameraDistance = -1f;
                continue;
            }
            // The sentry offset is rotated into the camera's local frame, and the listener's
            // rotation is then applied to its unit direction. This keeps the heard direction
            // matching the camera even if the listener sits elsewhere.
            Vector3 cameraPosition = Quaternion.Inverse(camera.Rotation) *
                                     (speaker.Target.transform.position - camera.Position);
            Transform listenerTransform = listener.transform;
            source.transform.position = listenerTransform.position + listenerTransform.rotation * cameraPosition.normalized;
            speaker.CameraDistance = cameraPosition.magnitude;
            // For example, at 10 m with a maximum of 30 m, the gain is 4*2/(2+0.5*8) = 1.33; at
            // user volume 0.5 the source volume becomes 0.67. Within 2 m the gain is 4, and at or
            // beyond the maximum it is 0.
            source.volume = userVolume * DistanceGain.Evaluate(speaker.CameraDistance, _settings.MaximumDistance.Value);
        }
    }

    static string ResolveAudioPath(string configuredPath)
    {
        // The default folder is SentrySound under the BepInEx plugin path.
        return AudioPathResolver.Resolve(configuredPath, typeof(Plugin).Assembly.Location, System.IO.Path.Combine(Paths.PluginPath, "SentrySound"));
    }

    /// <summary>
    /// Pairs a sentry with its speaker; CameraDistance stays -1 until the speaker has been
    /// positioned and is used only for diagnostics.
    /// </summary>
    sealed class Speaker
    {
        public Speaker(GameObject target, AudioSource source)
        {
            Target = target;
            Source = source;
        }

        public GameObject Target { get; }
        public AudioSource Source { get; }
        public float CameraDistance { get; set; } = -1f;
    }
}
