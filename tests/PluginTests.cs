// One test a job, through Plugin as BepInEx and the game join it.
using System.Linq;
using GTFO.API;
using SentrySound;
using SentrySound.Core;
using UnityEngine;
using Xunit;

public class PluginTests
{
    [Fact]
    public void LoadWritesDefaultSettingsAndWaitsForSentries()
    {
        // A null settings value leaves the .cfg absent, so the plug-in must write its defaults,
        // with a relative AudioFolder.
        using var game = new Game(settings: null);
        Assert.Contains("SentinelaFuracao 1.0.0 loaded. Waiting for sentries.", game.Log);
        Assert.Contains("AudioFolder = SentrySound", game.Settings);
    }

    [Fact]
    public void DisabledSentryGetsNoSpeaker()
    {
        using var game = new Game("[General]\nEnabled = false\n");
        game.Spawn(3);
        game.Frames(3);
        Assert.Contains("Audio is disabled in configuration.", game.Log);
        // With the plug-in disabled, no AudioSource may exist after the sentry's frames.
        Assert.Empty(Game.Speakers);
    }

    [Fact]
    public void DeployedSentryPlaysTheCurrentTrackWithDistanceVolume()
    {
        using var game = new Game();
        game.Spawn(10);
        game.RunUntil(() => Game.Speakers.Single().isPlaying && game.Log.Contains("Audio signal sentry"));
        AudioSource speaker = Game.Speakers.Single();
        Assert.Contains($"Now playing: {speaker.clip.name};", game.Log);
        // With no Volume in the settings, the factor is 0.25 times the gain at 10 of 30 units.
        Assert.Equal(0.25f * DistanceGain.Evaluate(10, 30), speaker.volume, 4);
        // The speaker sits at z 1, not at the sentry's 10, while the player stays at the origin.
        Assert.Equal(1f, speaker.transform.position.z, 4);
        Assert.Contains("Track 1: two (1.0s).", game.Log);
        // The broken file is reported, and loading of the other tracks goes on.
        Assert.Contains("broken.mp3': Not a valid MPEG file", game.Log);
        // Splitting on the phrase gives one part more than its count, so 4 parts mean three tracks
        // have started.
        game.RunUntil(() => game.Log.Split("Now playing: ").Length == 4);
        Assert.Equal(3, game.Log.Split("Now playing: ").Skip(1).Select(line => line.Split(';')[0]).Distinct().Count());
        // After three tracks, only one or two clips may still be live.
        Assert.InRange(UnityEngine.Object.FindObjectsOfType<AudioClip>().Length, 1, 2);
    }

    [Fact]
    public void DestroyedSentryLosesItsSpeaker()
    {
        using var game = new Game();
        GameObject sentry = game.Spawn(3);
        game.Frames(1);
        // One frame after the sentry is destroyed, its speaker must be gone as well.
        UnityEngine.Object.Destroy(sentry);
        game.Frames(1);
        Assert.Empty(Game.Speakers);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void ListenerIsCreatedOrTheSceneOneUsed(bool sceneHasListener)
    {
        using var game = new Game();
        // The scene listener is created before the sentry, so it exists when the plug-in looks for
        // one.
        if (sceneHasListener) new GameObject("SceneCamera").AddComponent<AudioListener>();
        game.Spawn(3);
        game.Frames(1);
        AudioListener listener = UnityEngine.Object.FindObjectsOfType<AudioListener>().Single(l => l.isActiveAndEnabled);
        // Exactly one listener may be active: the scene's one, or one the plug-in made.
        Assert.Equal(sceneHasListener ? "SceneCamera" : "SentrySound.LocalListener", listener.gameObject.name);
    }

    [Fact]
    public void PanelSliderSetsVolumeAndClosingSavesIt()
    {
        using var game = new Game();
        game.Spawn(3);
        Input.Press(KeyCode.P);
        game.Frames(1);
        Assert.Contains("box 'SentinelaFuracao'", GUI.Drawn);
        // The slider move applies to the next slider drawn, and two frames let the new volume
        // reach the speaker.
        GUI.SliderMove = 0.1f;
        game.Frames(2);
        Assert.Equal(0.1f * DistanceGain.Evaluate(3, 30), Game.Speakers.Single().volume, 4);
        Input.Press(KeyCode.P);
        game.Frames(1);
        // Drawn is cleared before every OnGUI, so it stays empty once the panel is closed.
        Assert.Empty(GUI.Drawn);
        // Closing the panel must save the volume to the .cfg.
        Assert.Contains("Volume = 0.1\n", game.Settings);
    }

    [Fact]
    public void OpenPanelKeepsClicksFromTheGame()
    {
        using var game = new Game();
        game.Spawn(3);
        Input.Press(KeyCode.P);
        // The mouse is pressed in the same frame that opens the panel.
        Input.SetMouseButton(0, true);
        game.Frames(1);
        Assert.False(InputMapper.DoGetButton(InputAction.Fire));
        GUI.Click = "Fechar";
        game.Frames(3);
        // The button is still held after the panel closes, so Fire must stay blocked.
        Assert.False(InputMapper.DoGetButton(InputAction.Fire));
        Input.SetMouseButton(0, false);
        game.Frames(3);
        Input.SetMouseButton(0, true);
        // After a release and a new press, the game sees Fire again.
        Assert.True(InputMapper.DoGetButton(InputAction.Fire));
    }

    [Fact]
    public void UnloadRemovesPatchesAndSpeakers()
    {
        // Dispose is called by hand, so a sentry can still be spawned after the plug-in is
        // unloaded.
        var game = new Game();
        game.Spawn(3);
        game.Frames(1);
        game.Dispose();
        game.Spawn(3);
        Assert.Empty(Game.Speakers);
        Assert.Single(game.Log.Split("Sentry spawn callback").Skip(1));
    }

    [Theory]
    [InlineData(new[] { 1, 0, 2 }, null)]
    [InlineData(new[] { 0, 0 }, "duplicate track index 0")]
    [InlineData(new[] { 0 }, "it has 1 track(s) and this player has 3")]
    public void ClientFollowsTheMastersPlanOrRefusesIt(int[] order, string refusal)
    {
        using var game = new Game(master: false);
        game.Spawn(3);
        game.RunUntil(() => game.Log.Contains("Audio library ready"));
        // Each duration is 1.0 s, and the plan says 0.1 s have already elapsed in it.
        NetworkAPI.InvokeEvent("SentrySound.PlaybackPlan", new SessionSync.PlanMessage { SessionId = 7, Order = order, Durations = order.Select(_ => 1.0).ToArray(), Elapsed = 0.1 });
        var sent = System.Diagnostics.Stopwatch.StartNew();
        AudioSource speaker = Game.Speakers.Single();
        // A valid plan must start the speaker; a refused one must log the reason.
        game.RunUntil(() => refusal == null ? speaker.isPlaying : game.Log.Contains(refusal));
        game.Frames(3);
        // Three more frames check that a refused plan never starts playback and that an accepted
        // one keeps playing.
        Assert.Equal(refusal == null, speaker.isPlaying);
        // Order {1,0,2} starts with track 1, which the load log names "two".
        if (refusal == null) Assert.Equal("two", speaker.clip.name);
        // Playback must be about 0.1 s ahead of the time since the message was sent: at 0.3 s
        // after sending, the position should be near 0.4 s.
        if (refusal == null) Assert.InRange(speaker.timeSamples / (double)speaker.clip.frequency - sent.Elapsed.TotalSeconds, 0, 0.1);
    }
}
