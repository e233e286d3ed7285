// The part of BepInEx's loader and of the game that the example plays, for the tests.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using BepInEx;
using GTFO.API;
using Player;
using SentrySound;
using SNetwork;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Tests must not run in parallel, because Game sets static state: the console, Paths,
/// SNet.IsMaster, the local player, Input and GUI.
/// </summary>
sealed class Game : IDisposable
{
    static readonly TextWriter Output = Console.Out;
    readonly StringWriter _log = new();
    readonly LocalPlayerAgent _player;

    static Game()
    {
        // Binding to port 0 lets the system choose a free port; the client is disposed at the end
        // of the constructor, so the port is released before NetworkAPI uses it.
        using var probe = new UdpClient(0);
        NetworkAPI.Port = ((System.Net.IPEndPoint)probe.Client.LocalEndPoint).Port;
        NetworkAPI.Peers.Add(NetworkAPI.Port);
    }

    /// <summary>Loads the plug-in with the test tracks; settings null leaves the .cfg absent.</summary>
    public Game(string settings = "", bool master = true)
    {
        // Each Game gets a new temporary BepInEx root, so no config or audio from another test is
        // seen.
        Paths.BepInExRootPath = Directory.CreateTempSubdirectory().FullName;
        string audio = Directory.CreateDirectory(Path.Combine(Paths.PluginPath, "SentrySound")).FullName;
        // Every file in data is copied, including broken.mp3, whose error the plug-in must log.
        foreach (string file in Directory.GetFiles("data")) File.Copy(file, Path.Combine(audio, Path.GetFileName(file)));
        // The settings text is appended after the Audio section, so it may open sections of its
        // own, such as [General].
        if (settings != null)
            File.WriteAllText(Directory.CreateDirectory(Paths.ConfigPath).FullName + "/dev.meldara.sentrysound.cfg", $"[Audio]\nAudioFolder = {audio}\n{settings}");
        SNet.IsMaster = master;
        FocusStateManager.CurrentState = eFocusState.FPS;
        // The player and its camera are in place before Load, so the plug-in finds a local player
        // from its first frame.
        _player = new GameObject("Player").AddComponent<LocalPlayerAgent>();
        _player.FPSCamera = new GameObject("Camera").AddComponent<FPSCamera>();
        PlayerManager.LocalPlayer = _player;
        // A synchronized writer serializes concurrent writes to the log.
        Console.SetOut(TextWriter.Synchronized(_log));
        Plugin = new Plugin();
        Plugin.Load();
    }

    public Plugin Plugin { get; }
    public string Log => _log.ToString();
    public string Settings => File.ReadAllText(Path.Combine(Paths.ConfigPath, "dev.meldara.sentrysound.cfg"));
    public static AudioSource[] Speakers => UnityEngine.Object.FindObjectsOfType<AudioSource>();

    public GameObject Spawn(float z)
    {
        var sentry = new GameObject("Sentry").AddComponent<SentryGunInstance>();
        sentry.transform.position = new Vector3(0, 0, z);
        sentry.OnGearSpawnComplete();
        return sentry.gameObject;
    }

    /// <summary>
    /// The count is decremented before each step, so 3 runs exactly three frames: 2, 1 and 0 step,
    /// and -1 stops.
    /// </summary>
    public void Frames(int count) => RunUntil(() => --count < 0);

    public void RunUntil(Func<bool> done)
    {
        var clock = Stopwatch.StartNew();
        while (!done())
        {
            // The limit is ten seconds of wall time, and a timeout shows the log gathered so far.
            Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out; log:\n" + Log);
            Frame.Step();
            Thread.Sleep(5);
        }
    }

    public void Dispose()
    {
        // Unload runs first, while the log is still captured; the console is restored last.
        Plugin.Unload();
        UnityEngine.Object.Destroy(_player.FPSCamera.gameObject);
        UnityEngine.Object.Destroy(_player.gameObject);
        foreach (var listener in UnityEngine.Object.FindObjectsOfType<AudioListener>()) UnityEngine.Object.Destroy(listener.gameObject);
        Console.SetOut(Output);
    }
}
