/*
 * Turns a configured audio-folder setting into an absolute directory path. Resolve reduces the
 * plugin assembly file path to its folder and hands off to ResolveFromDirectory. A blank setting
 * gives the default folder, and a rooted setting gives its normalised form. Any other setting is
 * tried against a list of candidate folders, and the first one that exists is returned.
 */
namespace SentrySound.Core;

#nullable disable

using System;
using System.Collections.Generic;
using System.IO;

/// <summary>Resolves deployment roots without depending on the process working directory.</summary>
public static class AudioPathResolver
{
    /// <summary>Resolves a practical folder chosen from either the game root or the plugin assembly.</summary>
    public static string Resolve(string configuredPath, string assemblyLocation, string defaultSourcePath)
    {
        // Without a usable assembly location, the directory stays null, so only the default folder
        // and the working-directory candidates are tried.
        string assemblyDirectory = !string.IsNullOrWhiteSpace(assemblyLocation)
            ? Path.GetDirectoryName(Path.GetFullPath(assemblyLocation))
            : null;

        return ResolveFromDirectory(configuredPath, assemblyDirectory, defaultSourcePath);
    }

    /// <summary>Resolves the configured path, preserving absolute paths and supporting assembly-relative paths.</summary>
    public static string ResolveFromDirectory(string configuredPath, string assemblyDirectory, string defaultSourcePath)
    {
        if (string.IsNullOrWhiteSpace(configuredPath))
        {
            return string.IsNullOrWhiteSpace(defaultSourcePath) ? string.Empty : Path.GetFullPath(defaultSourcePath);
        }

        string trimmed = configuredPath.Trim();
        if (Path.IsPathRooted(trimmed))
        {
            return Path.GetFullPath(trimmed);
        }

        // Candidates run from the assembly folder up through each ancestor, then the default, then
        // the working directory. For example, the setting Music with the folder /game/plugins
        // yields /game/plugins/Music, /game/Music, /Music, the default, then ./Music.
        var candidates = new List<string>();
        if (!string.IsNullOrWhiteSpace(assemblyDirectory))
        {
            string current = Path.GetFullPath(assemblyDirectory);
            while (!string.IsNullOrWhiteSpace(current))
            {
                candidates.Add(Path.GetFullPath(Path.Combine(current, trimmed)));
                current = Path.GetDirectoryName(current);
            }
        }

        if (!string.IsNullOrWhiteSpace(defaultSourcePath))
        {
            candidates.Add(Path.GetFullPath(defaultSourcePath));
        }

        candidates.Add(Path.GetFullPath(trimmed));

        foreach (string candidate in candidates)
        {
            if (Directory.Exists(candidate))
            {
                return candidate;
            }
        }

        // The list is never empty because the working-directory candidate is always added, so with
        // nothing on disk the nearest assembly-relative path is returned.
        return candidates[0];
    }
}
