/*
 * Shows a small centered volume panel, opened by a key press while the player is in first-person
 * focus and a target object is found. Tick runs every frame: it opens the panel, keeps it open, or
 * closes it when the target or camera is lost, focus changes, the player moves more than 5 units
 * away, or the panel key or Escape is pressed. Draw writes slider changes straight into the volume
 * setting and marks them unsaved, and Close saves them. The static BlocksInput flag stays true
 * while open, until both mouse buttons are released after closing, and for one further frame.
 */
using System;
using Player;
using SentrySound.Config;
using UnityEngine;

namespace SentrySound;

internal sealed class VolumePanel
{
    public static bool IsOpen { get; private set; }
    private static int _blockThroughFrame = -1;
    private static bool _waitingForRelease;
    public static bool BlocksInput => IsOpen || _waitingForRelease || Time.frameCount <= _blockThroughFrame;

    private readonly SentrySoundSettings _settings;
    private GameObject _target;
    private CursorLockMode _previousLock;
    private bool _previousVisible;
    private bool _dirty;
    public VolumePanel(SentrySoundSettings settings) => _settings=settings;

    public void Tick(Func<GameObject> findTarget)
    {
        // Runs only after a close, once neither mouse button is held, so the click that closed the
        // panel cannot reach the game.
        if (!IsOpen && _waitingForRelease && !Input.GetMouseButton(0) && !Input.GetMouseButton(1))
        {
            _waitingForRelease=false;
            // Extends blocking by one frame: a release seen at frame 100 keeps BlocksInput true
            // through frame 101.
            _blockThroughFrame=Time.frameCount + 1;
        }
        if(IsOpen)
        {
            var closeAgent=Player.PlayerManager.HasLocalPlayerAgent()
                ? Player.PlayerManager.GetLocalPlayerAgent()?.TryCast<LocalPlayerAgent>() : null;
            var closeCamera=closeAgent!=null?closeAgent.FPSCamera:null;
            if(_target==null || closeCamera==null || !Application.isFocused
                || FocusStateManager.CurrentState!=eFocusState.FPS
                || Vector3.Distance(closeCamera.Position,_target.transform.position)>5f
                || Input.GetKeyDown(_settings.PanelKey.Value)
                || Input.GetKeyDown(KeyCode.Escape))
            {
                Close();
                return;
            }
            // Applied on every open frame so the cursor stays free for the slider.
            UnlockCursor();
            return;
        }
        if (!_settings.Enabled.Value || !Application.isFocused || FocusStateManager.CurrentState!=eFocusState.FPS || !Input.GetKeyDown(_settings.PanelKey.Value)) return;
        _target=findTarget(); if(_target==null) return;
        // The cursor state is saved before unlocking so Close can restore it, but only if focus is
        // still first-person.
        _previousLock=Cursor.lockState; _previousVisible=Cursor.visible; IsOpen=true; UnlockCursor();
        Plugin.DiagnosticLog?.LogInfo("Local Volume panel opened.");
    }

    public static void UnlockCursor()
    {
        Cursor.lockState=CursorLockMode.None;
        Cursor.visible=true;
    }

    public void Close()
    {
        if(!IsOpen) return;
        // Blocks at once: this same frame must not reach the game.
        IsOpen=false; _target=null;
        _waitingForRelease=true;
        _blockThroughFrame=Time.frameCount + 1;
        if(FocusStateManager.CurrentState==eFocusState.FPS)
        {
            Cursor.lockState=_previousLock;
            Cursor.visible=_previousVisible;
        }
        // Closing saves: every setting must survive.
        if(_dirty) { try { _settings.Save(); _dirty=false; } catch(Exception e) { Plugin.DiagnosticLog?.LogError($"Could not save local Volume: {e}"); } }
        Plugin.DiagnosticLog?.LogInfo($"Local Volume panel closed; volume={_settings.Volume.Value:0.00}.");
    }

    /// <summary>
    /// Closes only when the open panel belongs to the given object.
    /// </summary>
    public void CloseForTarget(GameObject target) { if (IsOpen && _target==target) Close(); }

    public void Shutdown()
    {
        Close();
        // Clearing these after Close makes BlocksInput false immediately instead of waiting for a
        // mouse release.
        _waitingForRelease=false;
        _blockThroughFrame=-1;
    }

    public void Draw()
    {
        if(!IsOpen) return;
        // Width is capped at 380 with a 10-pixel margin on each side: a 300-pixel-wide screen
        // gives w=280 and x=10.
        float w=Math.Min(380f,Screen.width-20f),x=(Screen.width-w)/2,y=(Screen.height-190f)/2;
        GUI.Box(new Rect(x,y,w,190),"SentinelaFuracao");
        GUI.Label(new Rect(x+24,y+34,w-48,26),$"Volume  {Mathf.RoundToInt(_settings.Volume.Value*100)}%");
        var value=GUI.HorizontalSlider(new Rect(x+24,y+72,w-48,24),_settings.Volume.Value,0,1);
        // The small tolerance keeps float noise from marking the setting dirty, so only real moves
        // cause a save.
        if(Math.Abs(value-_settings.Volume.Value)>.0001f) { _settings.Volume.Value=Mathf.Clamp01(value); _dirty=true; }
        GUI.Label(new Rect(x+24,y+101,w-48,25),"Altera somente o som para você.");
        if(GUI.Button(new Rect(x+w-124,y+140,100,28),"Fechar")) Close();
    }
}
