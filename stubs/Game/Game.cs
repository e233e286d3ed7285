// Stand-in for the game's own types that the plug-in touches: the first-person camera, focus and game
// states, the sentry gun, the button queries and the session's master flag. The example drives them.
using System;
using System.Runtime.CompilerServices;
using GameData;
using UnityEngine;

public sealed class FPSCamera : MonoBehaviour
{
    public FPSCamera(IntPtr pointer) : base(pointer) { }

    public Vector3 Position => transform.position;
    public Quaternion Rotation => transform.rotation;
}

public enum eFocusState { None, FPS, Map, Dead, ComputerTerminal }

public static class FocusStateManager
{
    public static eFocusState CurrentState { get; set; }
}

public static class GameStateManager
{
    public static eGameStateName CurrentStateName { get; set; } = eGameStateName.InLevel;
}

public sealed class SentryGunInstance : MonoBehaviour
{
    public SentryGunInstance(IntPtr pointer) : base(pointer) { }

    /// <summary>The game calls this once a deployed sentry is set up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnGearSpawnComplete() { }
}

public enum InputAction { Fire, Aim }

public static class InputMapper
{
    /// <summary>Whether the action's button is held: Fire on the left mouse button, Aim on the right.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool DoGetButton(InputAction action) => Input.GetMouseButton((int)action);

    /// <summary>Whether the action's button went down this frame.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool DoGetButtonDown(InputAction action) => Input.GetMouseButtonDown((int)action);
}

namespace GameData
{
    public enum eGameStateName { NoLobby, Lobby, Generating, InLevel }
}

namespace SNetwork
{
    public static class SNet
    {
        /// <summary>Whether this player is the session's master; the example says otherwise with --client.</summary>
        public static bool IsMaster { get; set; } = true;
    }
}
