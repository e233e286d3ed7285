namespace SentrySound.Config;

using BepInEx.Configuration;
using UnityEngine;

/// <summary>The plug-in's settings, bound to BepInEx's .cfg file.</summary>
internal sealed class SentrySoundSettings
{
    readonly ConfigFile _file;

    SentrySoundSettings(ConfigFile file)
    {
        _file = file;
        Enabled = file.Bind("General", "Enabled", true, "Deployed sentries play music.");
        AudioFolder = file.Bind("Audio", "AudioFolder", "SentrySound", "Folder of MP3 and WAV files, absolute or relative.");
        Volume = file.Bind("Audio", "Volume", 0.25f, "Volume from 0 to 1.");
        MaximumDistance = file.Bind("Audio", "MaximumDistance", 30f, "Metres at which a sentry falls silent.");
        PanelKey = file.Bind("Controls", "PanelKey", KeyCode.P, "Opens the volume panel.");
    }

    /// <summary>Gets whether sentries play music.</summary>
    public ConfigEntry<bool> Enabled { get; }

    /// <summary>Gets the configured audio folder.</summary>
    public ConfigEntry<string> AudioFolder { get; }

    /// <summary>Gets the user's volume, from 0 to 1.</summary>
    public ConfigEntry<float> Volume { get; }

    /// <summary>Gets the distance at which a sentry becomes inaudible.</summary>
    public ConfigEntry<float> MaximumDistance { get; }

    /// <summary>Gets the key that opens and closes the volume panel.</summary>
    public ConfigEntry<KeyCode> PanelKey { get; }

    /// <summary>Binds the settings, writing absent ones with their defaults; later changes are saved only by <see cref="Save"/>.</summary>
    public static SentrySoundSettings Bind(ConfigFile config)
    {
        var settings = new SentrySoundSettings(config);
        config.SaveOnConfigSet = false;
        return settings;
    }

    /// <summary>Writes the current values to the .cfg file.</summary>
    public void Save() => _file.Save();
}
