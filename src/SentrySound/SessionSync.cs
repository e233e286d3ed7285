namespace SentrySound;

using System;
using System.Collections.Generic;
using BepInEx.Logging;
using GTFO.API;
using SentrySound.Core;
using SNetwork;
using UnityEngine;

/// <summary>
/// Shares one playlist and one playback position across the players of a session: the master makes
/// the plan and publishes it over the mod API; every other player validates and follows it.
/// </summary>
internal sealed class SessionSync : IDisposable
{
    const string PlanEvent = "SentrySound.PlaybackPlan";
    const float PublishInterval = 3f;
    static SessionSync _current;
    static bool _registered;

    readonly ManualLogSource _log;
    IReadOnlyList<TrackInfo> _tracks;
    double _startDspTime;
    float _nextPublish;
    int _refusedSession;

    /// <summary>Registers for the master's plans.</summary>
    public SessionSync(ManualLogSource log)
    {
        _log = log;
        _current = this;
        if (_registered) return;
        NetworkAPI.RegisterEvent<PlanMessage>(PlanEvent, (sender, plan) => _current?.Receive(sender, plan));
        _registered = true;
    }

    /// <summary>Gets the session's plan, or null until there is one.</summary>
    public PlaybackPlan Playlist { get; private set; }

    /// <summary>Gets the seconds played since the session's plan started.</summary>
    public double Elapsed => AudioSettings.dspTime - _startDspTime;

    /// <summary>Takes the library's tracks; the master makes the session's shuffled plan from them.</summary>
    public void SetLibrary(IReadOnlyList<TrackInfo> tracks)
    {
        _tracks = tracks;
        if (!SNet.IsMaster) return;
        if (tracks.Count == 0)
        {
            _log.LogWarning("The audio library has no tracks; there is no playlist to play.");
            return;
        }
        var plan = new PlaybackPlan(System.Random.Shared.Next(1, int.MaxValue), tracks.Count, (ulong)System.Random.Shared.NextInt64());
        for (int slot = 0; slot < plan.Order.Length; slot++) plan.Durations[slot] = tracks[plan.Order[slot]].Duration;
        Playlist = plan;
        _startDspTime = AudioSettings.dspTime;
        _log.LogInfo($"Playback session {plan.SessionId} started with {tracks.Count} track(s).");
    }

    /// <summary>The master publishes its plan now and then, so that players who join later pick it up.</summary>
    public void Tick()
    {
        if (!SNet.IsMaster || Playlist == null || Time.unscaledTime < _nextPublish) return;
        _nextPublish = Time.unscaledTime + PublishInterval;
        NetworkAPI.InvokeEvent(PlanEvent, new PlanMessage { SessionId = Playlist.SessionId, Order = Playlist.Order, Durations = Playlist.Durations, Elapsed = Elapsed });
    }

    /// <summary>Stops following the session.</summary>
    public void Dispose()
    {
        if (ReferenceEquals(_current, this)) _current = null;
        Playlist = null;
    }

    void Receive(ulong sender, PlanMessage message)
    {
        if (SNet.IsMaster || _tracks == null || message.SessionId == _refusedSession) return;
        (bool isValid, string error) = PlaybackPlan.Validate(message.Order, message.Durations, false);
        if (isValid && message.Order.Length != _tracks.Count)
            (isValid, error) = (false, $"it has {message.Order.Length} track(s) and this player has {_tracks.Count}.");
        if (!isValid)
        {
            _refusedSession = message.SessionId;
            _log.LogError($"Refused playback plan {message.SessionId} from master {sender}: {error}");
            return;
        }
        if (Playlist?.SessionId != message.SessionId)
        {
            Playlist = new PlaybackPlan(message.SessionId, message.Order, message.Durations);
            _log.LogInfo($"Joined playback session {message.SessionId} of master {sender}.");
        }
        _startDspTime = AudioSettings.dspTime - message.Elapsed;
    }

    /// <summary>The plan as the master publishes it.</summary>
    internal struct PlanMessage
    {
        public int SessionId;
        public int[] Order;
        public double[] Durations;
        public double Elapsed;
    }
}
