using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace mireTro.Installer.Io;

/// <summary>
/// Discovers and validates X-Plane installations.
/// </summary>
public static class XplaneInstallationLocator
{
    /// <summary>
    /// Returns X-Plane installation folders listed by X-Plane's install list files
    /// for X-Plane 11 and X-Plane 12. Missing or invalid entries are skipped.
    /// </summary>
    public static IReadOnlyList<string> FindValidXPlaneInstances()
    {
        // The set is case-insensitive, so the same folder listed in both the 11 and 12 files, or
        // with different casing, is returned only once.
        var results = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var installListPath in new[]
        {
            GetInstallListPath("x-plane_install_11.txt"),
            GetInstallListPath("x-plane_install_12.txt"),
        })
        {
            if (installListPath is null || !File.Exists(installListPath))
            {
                continue;
            }

            // Each non-blank line of an install list is one candidate folder.
            foreach (var rawPath in File.ReadAllLines(installListPath))
            {
                if (string.IsNullOrWhiteSpace(rawPath))
                {
                    continue;
                }

                try
                {
                    var normalizedPath = NormalizePath(rawPath.Trim());
                    if (IsValidXPlaneInstall(normalizedPath))
                    {
                        results.Add(normalizedPath);
                    }
                }
                catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
                {
                    continue;
                }
            }
        }

        return [.. results];
    }

    /// <summary>
    /// Resolves a user-selected folder to an X-Plane installation.
    /// Accepts the main X-Plane folder but also walks up to 3 parents to handle being
    /// pointed inside Resources or the executable.
    /// </summary>
    public static bool TryResolveXPlaneInstall(string selectedPath, out string xplanePath)
    {
        xplanePath = string.Empty;
        if (string.IsNullOrWhiteSpace(selectedPath))
        {
            return false;
        }

        string candidate;
        try
        {
            // Surrounding quotes are removed so that a pasted path like "C:\X-Plane 12" still
            // resolves.
            candidate = NormalizePath(selectedPath.Trim().Trim('"'));
        }
        catch (Exception ex) when (ex is ArgumentException or NotSupportedException or PathTooLongException)
        {
            return false;
        }

        // Checks the selection and up to three parents, four candidates in all, e.g.
        // Resources\plugins\x -> Resources\plugins -> Resources -> root. The loop stops early when
        // GetDirectoryName reaches the filesystem root and returns null.
        for (var i = 0; i <= 3 && !string.IsNullOrEmpty(candidate); i++, candidate = Path.GetDirectoryName(candidate) ?? string.Empty)
        {
            if (IsValidXPlaneInstall(candidate))
            {
                xplanePath = candidate;
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Normalizes a path to absolute form without a trailing separator.
    /// </summary>
    public static string NormalizePath(string path)
        => Path.TrimEndingDirectorySeparator(Path.GetFullPath(path));

    /// <summary>
    /// Returns the mireTro plugin directory under an X-Plane installation.
    /// </summary>
    public static string GetMiretroPluginDirectory(string xplanePath)
        => Path.Combine(xplanePath, "Resources", "plugins", "mireTro");

    /// <summary>
    /// True when the mireTro plugin directory exists under Resources/plugins.
    /// </summary>
    public static bool HasMiretroPlugin(string xplanePath)
        => Directory.Exists(GetMiretroPluginDirectory(xplanePath));

    private static bool IsValidXPlaneInstall(string path)
    {
        if (!Directory.Exists(path))
        {
            return false;
        }

        if (!Directory.Exists(Path.Combine(path, "Resources")))
        {
            return false;
        }

        // Any OS other than Windows, macOS or Linux never counts as a valid install.
        var executableName = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "X-Plane.exe"
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? "X-Plane.app"
            : RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? "X-Plane-x86_64"
            : null; // null when the OS isn't supported
        if (executableName is null)
        {
            return false;
        }

        var executablePath = Path.Combine(path, executableName);
        // On macOS, X-Plane.app is a bundle directory, so a directory is also accepted there.
        return File.Exists(executablePath) ||
               (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) && Directory.Exists(executablePath));
    }

    /// <summary>
    /// Returns null when the OS is unsupported or its home or LocalAppData variable is not set;
    /// callers skip those lists.
    /// </summary>
    private static string? GetInstallListPath(string fileName)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            var appData = Environment.GetEnvironmentVariable("LOCALAPPDATA");
            if (!string.IsNullOrEmpty(appData))
            {
                return Path.Combine(appData, fileName);
            }
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            var home = Environment.GetEnvironmentVariable("HOME");
            if (!string.IsNullOrEmpty(home))
            {
                return Path.Combine(home, "Library", "Preferences", fileName);
            }
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            var home = Environment.GetEnvironmentVariable("HOME");
            if (!string.IsNullOrEmpty(home))
            {
                return Path.Combine(home, ".x-plane", fileName);
            }
        }

        return null;
    }
}
