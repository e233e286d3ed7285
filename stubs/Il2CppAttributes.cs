// Stand-in for Il2CppInterop's attributes: a member kept from the IL2CPP side.
namespace Il2CppInterop.Runtime.Attributes;

using System;

[AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event)]
public sealed class HideFromIl2CppAttribute : Attribute { }
