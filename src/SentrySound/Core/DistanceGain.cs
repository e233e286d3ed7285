namespace SentrySound.Core;

#nullable disable

using System;

/// <summary>Pure distance calculations shared by production code and tests.</summary>
public static class DistanceGain
{
    /// <summary>Evaluates a fixed positional gain envelope.</summary>
    /// <param name="distance">Distance from the listener in metres.</param>
    /// <param name="maximumDistance">Distance at which the source becomes inaudible.</param>
    public static float Evaluate(float distance, float maximumDistance)
    {
        const float MaximumGain = 4f;
        const float MinimumDistance = 2f;
        const float Rolloff = 0.5f;

        if (!float.IsFinite(distance) || !float.IsFinite(maximumDistance) || maximumDistance <= 0f || distance >= maximumDistance)
        {
            return 0f;
        }

        float clamped = Math.Max(MinimumDistance, distance);
        return MaximumGain * MinimumDistance / (MinimumDistance + Rolloff * (clamped - MinimumDistance));
    }
}
