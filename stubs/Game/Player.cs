// Stand-in for the game's player types (namespace Player): the example creates the local player.
namespace Player;

using System;
using UnityEngine;

public static class PlayerManager
{
    /// <summary>Stand-in: the local player that the example creates.</summary>
    public static PlayerAgent LocalPlayer { get; set; }

    public static bool HasLocalPlayerAgent() => LocalPlayer != null;
    public static PlayerAgent GetLocalPlayerAgent() => LocalPlayer;
}

public class PlayerAgent : MonoBehaviour
{
    public PlayerAgent(IntPtr pointer) : base(pointer) { }
}

public sealed class LocalPlayerAgent : PlayerAgent
{
    public LocalPlayerAgent(IntPtr pointer) : base(pointer) { }

    public FPSCamera FPSCamera { get; set; }
}
