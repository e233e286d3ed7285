// Stand-in for Unity's engine (UnityEngine): clock, input, cursor, screen and immediate-mode GUI.
// The example sets what a player does (keys, mouse, slider moves, clicks); GUI records what was drawn.
namespace UnityEngine;

using System;
using System.Collections.Generic;
using System.Diagnostics;

public static class Time
{
    static readonly Stopwatch Clock = Stopwatch.StartNew();

    internal static double Now => Clock.Elapsed.TotalSeconds;
    public static float unscaledTime => (float)Now;
    public static int frameCount { get; internal set; }
}

public enum KeyCode
{
    None, Escape, Return, Space,
    A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
    F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
}

public static class Input
{
    static readonly HashSet<KeyCode> Pressed = new();
    static readonly bool[] Held = new bool[3];
    static readonly bool[] Down = new bool[3];

    public static bool GetKeyDown(KeyCode key) => Pressed.Contains(key);
    public static bool GetMouseButton(int button) => Held[button];
    public static bool GetMouseButtonDown(int button) => Down[button];

    /// <summary>Stand-in: a key pressed during the next frame.</summary>
    public static void Press(KeyCode key) => Pressed.Add(key);

    /// <summary>Stand-in: presses or releases a mouse button.</summary>
    public static void SetMouseButton(int button, bool held)
    {
        Down[button] = held && !Held[button];
        Held[button] = held;
    }

    internal static void EndFrame()
    {
        Pressed.Clear();
        Array.Clear(Down);
    }
}

public enum CursorLockMode { None, Locked, Confined }

public static class Cursor
{
    public static CursorLockMode lockState { get; set; }
    public static bool visible { get; set; } = true;
}

public static class Application
{
    public static bool isFocused { get; set; } = true;
}

public static class Screen
{
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
}

public static class GUI
{
    /// <summary>Stand-in: a line per control that the last OnGUI drew.</summary>
    public static List<string> Drawn { get; } = new();

    /// <summary>Stand-in: where the player drags the next slider drawn.</summary>
    public static float? SliderMove { get; set; }

    /// <summary>Stand-in: the text of the next button drawn that the player clicks.</summary>
    public static string Click { get; set; }

    public static void Box(Rect position, string text) => Drawn.Add($"box '{text}'");

    public static void Label(Rect position, string text) => Drawn.Add($"label '{text}'");

    public static float HorizontalSlider(Rect position, float value, float leftValue, float rightValue)
    {
        if (SliderMove is float moved) value = Math.Clamp(moved, leftValue, rightValue);
        SliderMove = null;
        Drawn.Add($"slider {value:0.00}");
        return value;
    }

    public static bool Button(Rect position, string text)
    {
        Drawn.Add($"button '{text}'");
        if (Click != text) return false;
        Click = null;
        return true;
    }
}
