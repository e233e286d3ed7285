// Stand-in for BepInEx 6's interpolated log handlers; it is here so that the plug-in's using resolves.
namespace BepInEx.Core.Logging.Interpolation;

/// <summary>The handler that BepInEx binds to interpolated log strings; the stand-in logs plain strings.</summary>
public ref struct BepInExLogInterpolatedStringHandler { }
