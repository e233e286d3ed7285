/*
 * Entry point of a BepInEx IL2CPP plugin for GTFO that binds its settings, attaches an audio host
 * component and applies every Harmony patch in this assembly. Load publishes the logger through
 * DiagnosticLog before the host or patches exist. Unload removes the patches, then shuts down and
 * destroys the host.
 */
using BepInEx;
using BepInEx.Logging;
using BepInEx.Unity.IL2CPP;
using BepInEx.Core.Logging.Interpolation;
using HarmonyLib;
using SentrySound.Config;

namespace SentrySound;

[BepInPlugin("dev.meldara.sentrysound", "SentinelaFuracao", "1.0.0")]
[BepInDependency("dev.gtfomodding.gtfo-api", BepInDependency.DependencyFlags.HardDependency)]
[BepInProcess("GTFO.exe")]
public sealed class Plugin : BasePlugin
{
    private Harmony? _harmony;
    private SentryAudioHost? _host;

    /// <summary>
    /// Holds null until Load runs, so it is only usable afterwards.
    /// </summary>
    internal static ManualLogSource DiagnosticLog { get; private set; } = null!;

    public override void Load()
    {
        DiagnosticLog = Log;
        SentrySoundSettings settings = SentrySoundSettings.Bind(Config);
        _host = AddComponent<SentryAudioHost>();
        _host.Initialize(settings, Log);
        Log.LogInfo($"Audio host attached to BepInEx manager; flags={_host.gameObject.hideFlags}; active={_host.gameObject.activeInHierarchy}; enabled={_host.enabled}.");
        _harmony = new Harmony("dev.meldara.sentrysound");
        _harmony.PatchAll(typeof(Plugin).Assembly);
        Log.LogInfo("SentinelaFuracao 1.0.0 loaded. Waiting for sentries.");
    }

    public override bool Unload()
    {
        _harmony?.UnpatchSelf();
        if (_host != null)
        {
            _host.Shutdown();
            UnityEngine.Object.Destroy(_host);
            // Cleared so a repeated Unload skips shutdown and destruction.
            _host = null;
        }
        return true;
    }
}
