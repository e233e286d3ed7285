namespace SentrySound.Core;

#nullable disable

using System;
using System.Linq;

/// <summary>Represents an ordered playlist with shared-session playback positions.</summary>
public sealed class PlaybackPlan
{
    /// <summary>Creates a shared random playback plan.</summary>
    public PlaybackPlan(int sessionId, int trackCount, ulong seed)
    {
        if (sessionId <= 0) throw new ArgumentOutOfRangeException(nameof(sessionId));
        if (trackCount <= 0) throw new ArgumentOutOfRangeException(nameof(trackCount));

        SessionId = sessionId;
        Order = Shuffle(trackCount, seed);
        Durations = Enumerable.Repeat(0d, trackCount).ToArray();
    }

    /// <summary>Creates a playback plan using the order published by the host.</summary>
    public PlaybackPlan(int sessionId, int[] order, double[] durations)
    {
        if (sessionId <= 0) throw new ArgumentOutOfRangeException(nameof(sessionId));
        var validation = Validate(order, durations, false);
        if (!validation.IsValid) throw new ArgumentOutOfRangeException(nameof(order), validation.Error ?? "Invalid playback order.");

        SessionId = sessionId;
        Order = (int[])order.Clone();
        Durations = (double[])durations.Clone();
    }

    /// <summary>Gets the synchronized playback session identifier.</summary>
    public int SessionId { get; }

    /// <summary>Gets the playlist track at each playback slot.</summary>
    public int[] Order { get; }

    /// <summary>Gets the predicted duration of each slot in seconds.</summary>
    public double[] Durations { get; }

    /// <summary>Gets the total duration of the playlist in seconds.</summary>
    public double Total => Durations.Sum();

    /// <summary>Locates the current track and its offset for an arbitrary elapsed time.</summary>
    public (int Track, double Offset) Locate(double elapsed)
    {
        double remainder = ((elapsed % Total) + Total) % Total;
        for (int i = 0; i < Durations.Length; i++)
        {
            if (remainder < Durations[i])
                return (Order[i], remainder);
            remainder -= Durations[i];
        }
        return (Order[0], 0);
    }

    /// <summary>Gets the playlist track that follows the supplied track in the playback order.</summary>
    public int NextIndex(int playlistTrack)
    {
        int slot = Array.IndexOf(Order, playlistTrack);
        return Order[(slot + 1) % Order.Length];
    }

    /// <summary>Validates a host-published playback order before it is applied.</summary>
    public static (bool IsValid, string Error) Validate(int[] order, double[] durations, bool allowRuntimeDurationExtension)
    {
        if (order == null || order.Length == 0) return (false, "Playback order is empty.");
        if (durations == null || durations.Length != order.Length) return (false, "Playback durations do not match the playback order.");

        bool[] seen = new bool[order.Length];
        foreach (int track in order)
        {
            if (track < 0 || track >= order.Length) return (false, $"Playback order contains invalid track index {track}.");
            if (seen[track]) return (false, $"Playback order contains duplicate track index {track}.");
            seen[track] = true;
        }

        foreach (double duration in durations)
        {
            if (duration <= 0 || (!allowRuntimeDurationExtension && double.IsInfinity(duration)))
                return (false, "Playback durations must be positive finite values.");
        }

        return (true, null);
    }

    static int[] Shuffle(int count, ulong seed)
    {
        var shuffled = Enumerable.Range(0, count).ToArray();
        var random = new Random((int)seed);
        for (int i = shuffled.Length - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            (shuffled[i], shuffled[j]) = (shuffled[j], shuffled[i]);
        }
        return shuffled;
    }
}
