// Does the part of BepInEx's loader and of the game: loads the plug-in, creates the local player,
// runs frames at about 60 a second and carries out one command a line from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using BepInEx;
using GTFO.API;
using Player;
using SentrySound;
using SNetwork;
using UnityEngine;

// args[0] is the BepInEx root, and later arguments are options. --port and --peer read the
// following argument through ++i, so the loop skips that value.
Paths.BepInExRootPath = Path.GetFullPath(args[0]);
for (int i = 1; i < args.Length; i++)
{
    if (args[i] == "--client") SNet.IsMaster = false;
    else if (args[i] == "--port") NetworkAPI.Port = int.Parse(args[++i]);
    else if (args[i] == "--peer") NetworkAPI.Peers.Add(int.Parse(args[++i]));
}

// The local player, its camera, the FPS focus and the locked cursor are set before plugin.Load, so
// the plug-in finds them already there.
var player = new GameObject("LocalPlayer").AddComponent<LocalPlayerAgent>();
player.FPSCamera = new GameObject("FPSCamera").AddComponent<FPSCamera>();
PlayerManager.LocalPlayer = player;
FocusStateManager.CurrentState = eFocusState.FPS;
Cursor.lockState = CursorLockMode.Locked;
Cursor.visible = false;

var plugin = new Plugin();
plugin.Load();

// A background thread feeds stdin lines into the queue. CompleteAdding at end of input is what
// lets the main loop tell when to stop.
var lines = new BlockingCollection<string>();
new Thread(() =>
{
    for (string line; (line = Console.ReadLine()) != null;) lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

var sentries = new Dictionary<int, GameObject>();
float yaw = 0;
double waitUntil = 0;
var clock = System.Diagnostics.Stopwatch.StartNew();
// Each pass steps one frame and then sleeps 16 ms, which gives roughly 60 frames a second. At most
// one command is taken per frame.
while (true)
{
    Frame.Step();
    Thread.Sleep(16);
    // While a wait is pending, no line is taken, but frames keep running.
    if (clock.Elapsed.TotalSeconds < waitUntil || !lines.TryTake(out string line))
    {
        // The loop ends only when input is exhausted and no wait is pending. For example, "wait 2"
        // as the last line keeps frames running for 2 more seconds before the unload.
        if (lines.IsCompleted && clock.Elapsed.TotalSeconds >= waitUntil) break;
        continue;
    }
    string[] word = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    try
    {
        switch (word.FirstOrDefault())
        {
            case null: break;
            case "wait": waitUntil = clock.Elapsed.TotalSeconds + Number(1); break;
            case "spawn":
                var sentry = new GameObject("Sentry").AddComponent<SentryGunInstance>();
                sentry.transform.position = new Vector3(Number(1), Number(2), Number(3));
                // Sentries are keyed by the instance id that is printed below, so "remove" takes
                // that id. An unknown id throws, and the error is reported as a bad command.
                sentries[sentry.gameObject.GetInstanceID()] = sentry.gameObject;
                sentry.OnGearSpawnComplete();
                Console.WriteLine($"sentry {sentry.gameObject.GetInstanceID()} at {sentry.transform.position}");
                break;
            case "remove": UnityEngine.Object.Destroy(sentries[int.Parse(word[1])]); break;
            case "move": player.FPSCamera.transform.position = new Vector3(Number(1), Number(2), Number(3)); break;
            case "turn":
                yaw += Number(1);
                player.FPSCamera.transform.rotation = Quaternion.AngleAxis(yaw, Vector3.up);
                break;
            case "key": Input.Press(Enum.Parse<KeyCode>(word[1], true)); break;
            case "mouse": Input.SetMouseButton(0, word[1] == "down"); break;
            case "focus": FocusStateManager.CurrentState = Enum.Parse<eFocusState>(word[1], true); break;
            case "slider": GUI.SliderMove = Number(1); break;
            // Everything after the first space is kept, so "click Save settings" sets "Save
            // settings".
            case "click": GUI.Click = line.Substring(line.IndexOf(' ') + 1); break;
            case "fire": Console.WriteLine($"fire={InputMapper.DoGetButton(InputAction.Fire)}"); break;
            case "status": Status(); break;
            case "unload": plugin.Unload(); break;
            default: Console.WriteLine($"unknown command '{word[0]}'"); break;
        }
    }
    catch (Exception ex)
    {
        // A missing word, a bad number or an unknown enum name lands here, and the loop carries on
        // with the next line.
        Console.WriteLine($"bad command '{line}': {ex.Message}");
    }

    // Number parses the given word of the current line with the invariant culture, so "0.5" parses
    // the same under any locale.
    float Number(int index) => float.Parse(word[index], CultureInfo.InvariantCulture);
}
// After input ends, the plug-in is unloaded once more, whether or not an "unload" command already
// ran.
plugin.Unload();

void Status()
{
    foreach (AudioSource source in UnityEngine.Object.FindObjectsOfType<AudioSource>())
    {
        string clip = source.clip != null ? source.clip.name : "none";
        // Playback time is position in samples over the sample rate. For example, 88200 samples at
        // 44100 Hz shows as 2.00s.
        double time = source.clip != null ? source.timeSamples / (double)source.clip.frequency : 0;
        Console.WriteLine($"speaker {source.gameObject.name}: clip={clip}; playing={source.isPlaying}; time={time:0.00}s; volume={source.volume:0.000}");
    }
    // The GUI.Drawn entries are printed joined with commas, or "closed" when there are none.
    Console.WriteLine($"panel: {(GUI.Drawn.Count == 0 ? "closed" : string.Join(", ", GUI.Drawn))}");
    Console.WriteLine($"cursor: {Cursor.lockState}; visible={Cursor.visible}");
}
