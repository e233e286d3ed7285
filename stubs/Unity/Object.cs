// Stand-in for Unity's engine (UnityEngine), which can't be had outside the game: plain objects with
// the members that SentrySound and the example call, and Frame.Step in place of Unity's player loop.
namespace UnityEngine;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Il2CppInterop.Runtime.InteropTypes;

/// <summary>Base of every engine object; equals null once destroyed, as Unity's does.</summary>
public class Object : Il2CppObjectBase
{
    static int _nextId;
    internal static readonly List<Object> Live = new();
    readonly int _id = ++_nextId;
    bool _destroyed;

    public Object() => Live.Add(this);

    public string name { get; set; }

    public int GetInstanceID() => _id;

    /// <summary>Destroys the object at once (Unity waits for the frame's end) and sends OnDestroy.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        obj._destroyed = true;
        Live.Remove(obj);
        obj.OnDestroyed();
    }

    private protected virtual void OnDestroyed() { }

    public static void DontDestroyOnLoad(Object target) { }

    /// <summary>The live objects of a type whose game objects are active.</summary>
    public static T[] FindObjectsOfType<T>() where T : Object =>
        Live.OfType<T>().Where(o => o is not Component c || c.gameObject.activeInHierarchy).ToArray();

    public static bool operator ==(Object a, Object b) =>
        a is null || a._destroyed ? b is null || b._destroyed : ReferenceEquals(a, b);

    public static bool operator !=(Object a, Object b) => !(a == b);

    public override bool Equals(object other) => other is Object o ? this == o : other is null && this == null;

    public override int GetHashCode() => _id;
}

public enum HideFlags { None = 0, HideAndDontSave = 61 }

/// <summary>A scene object holding components.</summary>
public sealed class GameObject : Object
{
    internal readonly List<Component> Components = new();

    public GameObject(string name) => this.name = name;

    public HideFlags hideFlags { get; set; }
    public bool activeInHierarchy => this != null;
    public Transform transform { get; } = new();

    /// <summary>Constructs the component through its (IntPtr) constructor, as Il2CppInterop does.</summary>
    public T AddComponent<T>() where T : Component
    {
        var component = (T)Activator.CreateInstance(typeof(T), IntPtr.Zero);
        component.gameObject = this;
        Components.Add(component);
        return component;
    }

    private protected override void OnDestroyed()
    {
        foreach (Component component in Components.ToArray()) Destroy(component);
    }
}

/// <summary>A position and rotation (no hierarchy math: positions are world positions).</summary>
public sealed class Transform
{
    public Vector3 position { get; set; }
    public Quaternion rotation { get; set; } = Quaternion.identity;

    public void SetParent(Transform parent, bool worldPositionStays) { }
}

public class Component : Object
{
    public Component(IntPtr pointer) { }

    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;

    private protected override void OnDestroyed() => gameObject.Components.Remove(this);
}

public class Behaviour : Component
{
    public Behaviour(IntPtr pointer) : base(pointer) { }

    public bool enabled { get; set; } = true;
    public bool isActiveAndEnabled => enabled && this != null && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    public MonoBehaviour(IntPtr pointer) : base(pointer) { }

    private protected override void OnDestroyed()
    {
        base.OnDestroyed();
        Send("OnDestroy");
    }

    /// <summary>Calls a message method such as Update by name, as Unity does.</summary>
    internal void Send(string message) =>
        GetType().GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null)
            ?.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
}

/// <summary>Stand-in for Unity's player loop.</summary>
public static class Frame
{
    /// <summary>Raised at the start of each frame, before any Update.</summary>
    public static event Action Started;

    /// <summary>Runs one frame: Update, LateUpdate and OnGUI of the live, enabled behaviours.</summary>
    public static void Step()
    {
        Time.frameCount++;
        Started?.Invoke();
        foreach (string message in new[] { "Update", "LateUpdate", "OnGUI" })
        {
            if (message == "OnGUI") GUI.Drawn.Clear();
            foreach (MonoBehaviour behaviour in Object.Live.OfType<MonoBehaviour>().ToArray())
                if (behaviour.isActiveAndEnabled) behaviour.Send(message);
        }
        Input.EndFrame();
    }
}
