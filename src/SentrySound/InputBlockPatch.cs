namespace SentrySound;

using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

/// <summary>Reports no button press to the game while the volume panel blocks input.</summary>
[HarmonyPatch]
internal static class InputBlockPatch
{
    static IEnumerable<MethodBase> TargetMethods()
    {
        yield return AccessTools.Method(typeof(InputMapper), nameof(InputMapper.DoGetButton));
        yield return AccessTools.Method(typeof(InputMapper), nameof(InputMapper.DoGetButtonDown));
    }

    [HarmonyWrapSafe]
    [HarmonyPrefix]
    static bool Prefix(ref bool __result)
    {
        if (!VolumePanel.BlocksInput) return true;
        __result = false;
        return false;
    }
}
