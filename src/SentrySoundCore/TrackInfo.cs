namespace SentrySound.Core;

/// <summary>The static facts about one decoded track: its name, a content identity, and its
/// sample rate.</summary>
/// <param name="Name">The track name (`kick`).</param>
/// <param name="ContentHash">The content hash of the samples as a string.</param>
/// <param name="Frames">The number of mono sample frames decoded.</param>
/// <param name="Rate">The sample rate in hertz.</param>
public sealed record TrackInfo(string Name, string ContentHash, int Frames, int Rate)
{
    /// <summary>The track's duration in seconds: `Frames / Rate`.</summary>
    public double Duration => (double)Frames / Rate;
}
