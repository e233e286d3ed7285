/*
 * A Harmony postfix on the sentry's spawn-complete callback that logs whether an audio host exists
 * and, if one does, attaches a speaker to that sentry.
 */
namespace SentrySound;

using GameData;
using HarmonyLib;
using UnityEngine;

[HarmonyPatch(typeof(SentryGunInstance), "OnGearSpawnComplete")]
internal static class SentryDeployedPatch
{
    [HarmonyWrapSafe]
    [HarmonyPostfix]
    static void Postfix(SentryGunInstance __instance)
    {
        Plugin.DiagnosticLog?.LogInfo($"Sentry spawn callback received; audioHostAvailable={SentryAudioHost.Instance != null}.");
        SentryAudioHost.Instance?.Attach(__instance.gameObject);
    }
}
