// The rules that the jobs rest on: the shared plan, the audio folder, the distance gain and the decoder.
using System;
using System.IO;
using System.Linq;
using SentrySound.Core;
using Xunit;

public class CoreTests
{
    /// <summary>
    /// Each row gives an order (track indexes in play order), their durations, whether an infinite
    /// duration is allowed, and the text the refusal must contain; a null text means the plan must
    /// pass. An infinite duration is refused unless allowExtension is true.
    /// </summary>
    [Theory]
    [InlineData(new int[0], new double[0], false, "empty")]
    [InlineData(new[] { 0, 1 }, new[] { 1.0 }, false, "do not match")]
    [InlineData(new[] { 0, 2 }, new[] { 1.0, 1.0 }, false, "invalid track index 2")]
    [InlineData(new[] { 1, 1 }, new[] { 1.0, 1.0 }, false, "duplicate track index 1")]
    [InlineData(new[] { 1, 0 }, new[] { 1.0, 0.0 }, false, "positive")]
    [InlineData(new[] { 1, 0 }, new[] { 1.0, double.PositiveInfinity }, false, "positive")]
    [InlineData(new[] { 1, 0 }, new[] { 1.0, double.PositiveInfinity }, true, null)]
    public void ValidateRefusesBadPlans(int[] order, double[] durations, bool allowExtension, string error)
    {
        (bool isValid, string message) = PlaybackPlan.Validate(order, durations, allowExtension);
        // A row passes only when validity matches the absence of an expected message, so a valid
        // plan with an expected message fails too.
        Assert.Equal(error == null, isValid);
        if (error != null) Assert.Contains(error, message);
    }

    [Fact]
    public void LocateWrapsAroundAndNextIndexFollowsTheOrder()
    {
        // Durations follow positions in the order, not track indexes: track 2 covers 0 to 1 s,
        // track 0 covers 1 to 3 s and track 1 covers 3 to 6 s, so 1.5 s is track 0 at 0.5 s.
        var plan = new PlaybackPlan(1, new[] { 2, 0, 1 }, new[] { 1.0, 2.0, 3.0 });
        Assert.Equal((2, 0.5), plan.Locate(0.5));
        Assert.Equal((0, 0.5), plan.Locate(1.5));
        // Times wrap around the 6 s total: 6.5 s becomes 0.5 s, and -0.5 s becomes 5.5 s, which is
        // track 1 at 2.5 s.
        Assert.Equal((2, 0.5), plan.Locate(6.5));
        Assert.Equal((1, 2.5), plan.Locate(-0.5));
        // The constructor refuses the infinite duration that Validate accepts only with
        // allowExtension.
        Assert.Throws<ArgumentOutOfRangeException>(() => new PlaybackPlan(1, new[] { 1, 0 }, new[] { 1.0, double.PositiveInfinity }));
        // NextIndex takes a track index and returns the one after it in the order, wrapping from
        // the last position (track 1) back to track 2.
        Assert.Equal(0, plan.NextIndex(2));
        Assert.Equal(2, plan.NextIndex(1));
        // The three-argument form must produce an order holding each of 0 to 8 exactly once.
        Assert.Equal(Enumerable.Range(0, 9), new PlaybackPlan(1, 9, 42).Order.OrderBy(i => i));
    }

    [Fact]
    public void ResolverPrefersAnExistingFolder()
    {
        string root = Directory.CreateTempSubdirectory().FullName;
        // The plug-in path is built as the file inside root/plugins/SentrySound, so root is two
        // levels above the plug-in's folder.
        string plugin = Directory.CreateDirectory(Path.Combine(root, "plugins", "SentrySound")).FullName + "/SentrySound.dll";
        string fallback = Path.Combine(root, "fallback");
        // A blank setting gives the fallback, and an empty setting with an empty fallback gives an
        // empty path.
        Assert.Equal(fallback, AudioPathResolver.Resolve(" ", plugin, fallback));
        Assert.Equal(string.Empty, AudioPathResolver.Resolve("", plugin, ""));
        Assert.Equal("/abs/music", AudioPathResolver.Resolve("/abs/music", plugin, fallback));
        // While neither folder exists, a relative name resolves inside the plug-in's folder.
        Assert.Equal(Path.Combine(root, "plugins", "SentrySound", "music"), AudioPathResolver.Resolve("music", plugin, fallback));
        Directory.CreateDirectory(fallback);
        // These steps must run in this order, since each created folder changes the answer: an
        // existing fallback wins over the plug-in folder, and an existing folder under root wins
        // over both.
        Assert.Equal(fallback, AudioPathResolver.Resolve("music", plugin, fallback));
        Directory.CreateDirectory(Path.Combine(root, "music"));
        Assert.Equal(Path.Combine(root, "music"), AudioPathResolver.Resolve("music", plugin, fallback));
    }

    /// <summary>
    /// Gains are compared to four decimal places: 4 close in, 4/3 at a third of the maximum, 0 at
    /// the maximum, and 0 for a NaN distance or a zero maximum.
    /// </summary>
    [Theory]
    [InlineData(0.5f, 30f, 4f)]
    [InlineData(10f, 30f, 4f / 3)]
    [InlineData(30f, 30f, 0f)]
    [InlineData(float.NaN, 30f, 0f)]
    [InlineData(5f, 0f, 0f)]
    public void DistanceGainEdges(float distance, float maximum, float gain) =>
        Assert.Equal(gain, DistanceGain.Evaluate(distance, maximum), 4);

    [Theory]
    [InlineData("data/one.mp3", "one")]
    [InlineData("data/two.wav", "two")]
    public void DecoderYieldsMonoTrack(string path, string name)
    {
        // Both files in the data folder must decode to 8000 Hz with one sample per frame, so the
        // sample count equals the frame count.
        DecodedTrack track = TrackDecoder.Decode(path);
        Assert.Equal(name, track.Info.Name);
        Assert.Equal(8000, track.Info.Rate);
        Assert.Equal(track.Samples.Length, track.Info.Frames);
        Assert.InRange(track.Info.Duration, 1.0, 1.2);
        // PeakIndex must point at a sample whose magnitude is the largest in the track.
        Assert.Equal(track.Samples.Max(Math.Abs), Math.Abs(track.Samples[track.PeakIndex]));
    }

    [Theory]
    [InlineData("broken.mp3")]
    [InlineData("broken.wav")]
    public void DecoderThrowsOnABrokenFile(string name)
    {
        string path = Path.Combine(Directory.CreateTempSubdirectory().FullName, name);
        File.WriteAllText(path, "not audio");
        // Any exception type passes, because the two formats may fail in different ways.
        Assert.ThrowsAny<Exception>(() => TrackDecoder.Decode(path));
    }
}
