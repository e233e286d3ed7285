// Stand-in for the game's mod API network events (GTFO.API): events travel as UDP datagrams on the
// loopback address between the game processes of this machine, and are delivered during a frame.
namespace GTFO.API;

using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using UnityEngine;

public static class NetworkAPI
{
    static readonly JsonSerializerOptions Json = new() { IncludeFields = true };
    static readonly Dictionary<string, Action<ulong, string>> Handlers = new();
    static UdpClient _socket;

    /// <summary>Stand-in: this process's port; 0 keeps it off the network.</summary>
    public static int Port { get; set; }

    /// <summary>Stand-in: the other players' ports.</summary>
    public static List<int> Peers { get; } = new();

    /// <summary>Calls onReceive with the sender's id and payload for each such event from another player.</summary>
    public static void RegisterEvent<T>(string eventName, Action<ulong, T> onReceive) where T : struct
    {
        Handlers[eventName] = (sender, text) => onReceive(sender, JsonSerializer.Deserialize<T>(text, Json));
        if (_socket != null || Port <= 0) return;
        _socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, Port));
        Frame.Started += Receive;
    }

    /// <summary>Sends the event to the other players.</summary>
    public static void InvokeEvent<T>(string eventName, T payload) where T : struct
    {
        if (_socket == null) return;
        byte[] data = Encoding.UTF8.GetBytes(eventName + "\n" + JsonSerializer.Serialize(payload, Json));
        foreach (int peer in Peers) _socket.Send(data, data.Length, new IPEndPoint(IPAddress.Loopback, peer));
    }

    static void Receive()
    {
        while (_socket.Available > 0)
        {
            IPEndPoint sender = null;
            string[] parts = Encoding.UTF8.GetString(_socket.Receive(ref sender)).Split('\n', 2);
            if (Handlers.TryGetValue(parts[0], out Action<ulong, string> handler)) handler((ulong)sender.Port, parts[1]);
        }
    }
}
