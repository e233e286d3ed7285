// Stand-in for BepInEx 6's configuration: a .cfg file of `[Section]` and `Key = value` lines, read on
// construction and written back by Save.
namespace BepInEx.Configuration;

using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;

public sealed class ConfigFile
{
    readonly Dictionary<(string, string), string> _read = new();
    readonly List<ConfigEntryBase> _entries = new();

    public ConfigFile(string configPath, bool saveOnInit)
    {
        ConfigFilePath = configPath;
        string section = "";
        foreach (string line in File.Exists(configPath) ? File.ReadAllLines(configPath) : new string[0])
        {
            string text = line.Trim();
            int equals = text.IndexOf('=');
            if (text.StartsWith('[') && text.EndsWith(']')) section = text[1..^1];
            else if (!text.StartsWith('#') && equals > 0) _read[(section, text[..equals].Trim())] = text[(equals + 1)..].Trim();
        }
        if (saveOnInit) Save();
    }

    public string ConfigFilePath { get; }

    /// <summary>Whether setting an entry's Value writes the file.</summary>
    public bool SaveOnConfigSet { get; set; } = true;

    /// <summary>Adds a setting, taking its value from the file where it stands there.</summary>
    public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
    {
        // Binding the same section and key twice adds a second entry in this stub, whereas BepInEx
        // returns the entry that is already bound.
        var entry = new ConfigEntry<T>(this, section, key, description, defaultValue);
        if (_read.TryGetValue((section, key), out string text)) entry.Text = text;
        _entries.Add(entry);
        if (SaveOnConfigSet) Save();
        return entry;
    }

    /// <summary>
    /// This stub writes only each entry's description and value, grouped by section in binding
    /// order. BepInEx also writes a file header and each setting's type and default value.
    /// </summary>
    public void Save()
    {
        var text = new StringBuilder();
        foreach (IGrouping<string, ConfigEntryBase> section in _entries.GroupBy(e => e.Section))
        {
            text.Append($"[{section.Key}]\n\n");
            foreach (ConfigEntryBase entry in section) text.Append($"## {entry.Description}\n{entry.Key} = {entry.Text}\n\n");
        }
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
        File.WriteAllText(ConfigFilePath, text.ToString());
    }
}

public abstract class ConfigEntryBase
{
    private protected ConfigEntryBase(ConfigFile file, string section, string key, string description) =>
        (ConfigFile, Section, Key, Description) = (file, section, key, description);

    public ConfigFile ConfigFile { get; }
    public string Section { get; }
    public string Key { get; }
    public string Description { get; }
    internal abstract string Text { get; set; }
}

public sealed class ConfigEntry<T> : ConfigEntryBase
{
    static readonly TypeConverter Converter = TypeDescriptor.GetConverter(typeof(T));
    T _value;

    internal ConfigEntry(ConfigFile file, string section, string key, string description, T value)
        : base(file, section, key, description) => _value = value;

    public T Value
    {
        get => _value;
        set
        {
            _value = value;
            if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
        }
    }

    internal override string Text
    {
        get => Converter.ConvertToInvariantString(_value);
        set => _value = (T)Converter.ConvertFromInvariantString(value);
    }
}
