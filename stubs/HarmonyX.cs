// Stand-in for the two HarmonyX additions that Lib.Harmony lacks. [HarmonyWrapSafe] is a marker
// here: Lib.Harmony does not wrap the patch in a try/catch.
namespace HarmonyLib;

using System;

public static class HarmonyXExtensions
{
    /// <summary>Removes every patch that this Harmony instance applied.</summary>
    public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
}

[AttributeUsage(AttributeTargets.Method)]
public sealed class HarmonyWrapSafeAttribute : Attribute { }
