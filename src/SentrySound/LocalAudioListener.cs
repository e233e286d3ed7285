/*
 * Keeps one AudioListener active for the plug-in's speakers. It prefers any other enabled listener
 * in the scene, and only when there is none does it create its own on a hidden, persistent object
 * that follows the local player's FPS camera. Refresh is meant to be called over and over. While
 * its own listener is in use it rescans at most once a second, and while an external one stays
 * enabled it does not rescan at all, unless forceScan is set. With no speakers, no local player or
 * no camera, it disables its own listener and reports none.
 */
using System;
using BepInEx.Logging;
using Player;
using UnityEngine;

namespace SentrySound;

internal sealed class LocalAudioListener : IDisposable
{
    private readonly ManualLogSource _log;
    private GameObject? _holder;
    private AudioListener? _owned;
    private AudioListener? _active;
    private float _nextScan;
    private int _lastListenerId;

    public LocalAudioListener(ManualLogSource log) => _log = log;

    public AudioListener? Active => _active;

    public void Refresh(bool hasSpeakers, bool forceScan = false)
    {
        if (!hasSpeakers || !PlayerManager.HasLocalPlayerAgent())
        {
            if (_owned != null) _owned.enabled = false;
            _active = null;
            return;
        }

        var player = PlayerManager.GetLocalPlayerAgent()?.TryCast<LocalPlayerAgent>();
        var camera = player != null ? player.FPSCamera : null;
        if (camera == null)
        {
            if (_owned != null) _owned.enabled = false;
            _active = null;
            return;
        }

        // The owned holder is moved to the camera on every call, even while an external listener
        // is active, so it is already in place if it is needed again.
        if (_holder != null)
        {
            _holder.transform.position = camera.Position;
            _holder.transform.rotation = camera.Rotation;
        }

        // An external listener is kept until it is disabled. The owned one is kept only until
        // _nextScan, so an external listener that appears is adopted within about a second.
        if (!forceScan && _active != null && _active.isActiveAndEnabled &&
            (_active != _owned || Time.unscaledTime < _nextScan))
            return;

        _nextScan = Time.unscaledTime + 1f;
        AudioListener? external = null;
        foreach (var candidate in UnityEngine.Object.FindObjectsOfType<AudioListener>())
        {
            // The first enabled listener found wins. The owned listener is skipped so that it
            // never counts as external.
            if (candidate != null && candidate != _owned && candidate.isActiveAndEnabled)
            {
                external = candidate;
                break;
            }
        }
        if (external != null)
        {
            // The owned listener is disabled so that only one listener stays enabled, since Unity
            // warns when a scene has more than one.
            if (_owned != null) _owned.enabled = false;
            _active = external;
        }
        else
        {
            if (_owned == null)
            {
                _holder = new GameObject("SentrySound.LocalListener") { hideFlags = HideFlags.HideAndDontSave };
                _holder.transform.position = camera.Position;
                _holder.transform.rotation = camera.Rotation;
                UnityEngine.Object.DontDestroyOnLoad(_holder);
                _owned = _holder.AddComponent<AudioListener>();
                _log.LogInfo("No active Unity AudioListener found. Created listener following the local player's camera.");
            }
            _owned.enabled = true;
            _active = _owned;
        }

        // Logging happens only when the active listener changes, not on every call.
        var id = _active.GetInstanceID();
        if (id != _lastListenerId)
        {
            _lastListenerId = id;
            _log.LogInfo($"Audio listener: {_active.gameObject.name}; owned={_active == _owned}; volume={AudioListener.volume:0.00}; paused={AudioListener.pause}.");
        }
    }

    public void Dispose()
    {
        if (_owned != null) _owned.enabled = false;
        if (_holder != null) UnityEngine.Object.Destroy(_holder);
        _owned = null;
        _holder = null;
        _active = null;
    }
}
