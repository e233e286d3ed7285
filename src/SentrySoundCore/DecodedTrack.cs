namespace SentrySound.Core;

/// <summary>One decoded mono track.</summary>
/// <param name="Info">The static facts about the track.</param>
/// <param name="Samples">Mono float samples.</param>
/// <param name="PeakIndex">Index of the peak in the track.</param>
public sealed record DecodedTrack(
    TrackInfo Info,
    float[] Samples,
    int PeakIndex = 0);
