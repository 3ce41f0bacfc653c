using System;
using System.IO;

namespace mireTro.Installer.Io;

public static class PathProvider
{
    /// <summary>
    /// Empty until SetAppDataPath runs, so the derived folder properties are relative paths before
    /// then.
    /// </summary>
    private static string s_appDataPath = "";
    private static string s_installedClientPath = "";

    /// <summary>
    ///     Gets the mireTro app data directory.
    /// </summary>
    /// <returns>The mireTro app data directory.</returns>
    public static string AppDataPath => s_appDataPath;

    /// <summary>
    ///     Gets the installed X-Plane client path.
    /// </summary>
    /// <returns>The known installed client path.</returns>
    public static string InstalledClientPath => s_installedClientPath;

    /// <summary>
    ///     Gets the mireTro configuration file path.
    /// </summary>
    public static string MiretroConfigFile => Path.Combine(s_appDataPath, "MiretroConfig.json");

    /// <summary>
    ///     Gets the mireTro log folder.
    /// </summary>
    public static string LogsFolderPath => Path.Combine(s_appDataPath, "Logs");

    /// <summary>
    ///     Gets the mireTro notification sound folder.
    /// </summary>
    public static string SoundsFolderPath => Path.Combine(s_appDataPath, "Sounds");

    /// <summary>
    ///     Sets the mireTro app data directory.
    /// </summary>
    /// <param name="path">The app data directory.</param>
    public static void SetAppDataPath(string path)
    {
        // Stored as given, unlike SetInstalledClientPath which normalizes its input.
        s_appDataPath = path;
    }

    /// <summary>
    ///     Gets the standard mireTro app data directory for the current Windows process.
    /// </summary>
    /// <returns>The standard Windows mireTro app data directory.</returns>
    public static string GetDefaultAppDataPath()
    {
        var localApplicationData = NormalizeWindowsPath(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));

        // Only a drive-letter path is accepted, so an odd environment falls through to the user
        // profile.
        if (IsAbsoluteWindowsPath(localApplicationData))
            return Path.Combine(localApplicationData, "org.quamerio.miretro");

        var userProfile = NormalizeWindowsPath(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
        if (IsAbsoluteWindowsPath(userProfile))
            return Path.Combine(userProfile, "AppData", "Local", "org.quamerio.miretro");

        // Last resort uses the raw value, which may itself be relative or empty.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "org.quamerio.miretro");
    }

    /// <summary>
    ///     Converts a reported installed-client path into the mireTro app data directory.
    /// </summary>
    /// <param name="path">An installed plugin, Application directory, or file path.</param>
    /// <returns>The mireTro app data directory to use.</returns>
    public static string ResolveWindowsAppDataPath(string path)
    {
        var defaultAppDataPath = GetDefaultAppDataPath();

        // Null is treated like an empty path and yields the default location.
        var normalized = NormalizeWindowsPath(path ?? string.Empty);
        if (string.IsNullOrWhiteSpace(normalized))
            return defaultAppDataPath;

        var candidate = normalized;
        // A name containing a dot counts as a file, so a folder like "X-Plane 12.1" without a
        // trailing separator is also cut to its parent.
        if (LooksLikeFilePath(normalized))
        {
            var directory = Path.GetDirectoryName(normalized);
            candidate = string.IsNullOrWhiteSpace(directory)
                ? string.Empty
                : directory;
        }

        if (string.IsNullOrWhiteSpace(candidate))
            return defaultAppDataPath;

        // A trailing "Application" folder is stepped over, e.g. "C:\mireTro\Application" becomes
        // "C:\mireTro".
        if (string.Equals(Path.GetFileName(candidate), "Application", StringComparison.OrdinalIgnoreCase))
        {
            var parent = Path.GetDirectoryName(candidate);
            if (!string.IsNullOrWhiteSpace(parent))
                return parent;
        }

        return candidate;
    }

    /// <summary>
    ///     Normalizes local Windows paths reported across the installer and plugin boundary.
    /// </summary>
    /// <param name="path">A reported path.</param>
    /// <returns>The normalized path.</returns>
    public static string NormalizeWindowsPath(string path)
    {
        // Already absolute paths return after trimming only, so later repairs never alter a valid
        // path.
        var normalized = path.Trim().Trim('"');
        if (string.IsNullOrEmpty(normalized) || IsAbsoluteWindowsPath(normalized))
            return normalized;

        // Strips leading junk such as "?*", keeping separators and colons so the drive repairs
        // below still see them.
        normalized = TrimLeadingNonPathCharacters(normalized);
        // Repairs "C::\x" to "C:\x" and "C\x" to "C:\x".
        normalized = CollapseMalformedDrivePrefix(normalized);
        if (IsAbsoluteWindowsPath(normalized))
            return normalized;

        // A path that lost its drive letter gets the drive of the user profile, else the system
        // directory.
        if (normalized.StartsWith(":\\", StringComparison.Ordinal) ||
            normalized.StartsWith(":/", StringComparison.Ordinal))
        {
            var drivePrefix = GetWindowsDrivePrefix(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            if (string.IsNullOrEmpty(drivePrefix))
                drivePrefix = GetWindowsDrivePrefix(Environment.SystemDirectory);

            if (!string.IsNullOrEmpty(drivePrefix))
                return drivePrefix + normalized;
        }

        // Anything before "\Users\" is discarded and replaced by the local drive, e.g.
        // "garbage\Users\a" becomes "C:\Users\a".
        var usersIndex = normalized.IndexOf("\\Users\\", StringComparison.OrdinalIgnoreCase);
        if (usersIndex >= 0)
        {
            var drivePrefix = GetWindowsDrivePrefix(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile));
            if (string.IsNullOrEmpty(drivePrefix))
                drivePrefix = GetWindowsDrivePrefix(Environment.SystemDirectory);

            if (!string.IsNullOrEmpty(drivePrefix))
                return drivePrefix + normalized[usersIndex..];
        }

        // May still be relative when no repair applied or no drive could be found.
        return normalized;
    }

    /// <summary>
    ///     Sets the installed X-Plane client path.
    /// </summary>
    /// <param name="path">The installed client path.</param>
    public static void SetInstalledClientPath(string path)
    {
        s_installedClientPath = NormalizeWindowsPath(path);
    }

    private static bool IsAbsoluteWindowsPath(string path)
    {
        // Requires letter, colon and separator; "C:" alone or "C:x" are not absolute here.
        return path.Length >= 3
               && char.IsLetter(path[0])
               && path[1] == ':'
               && (path[2] == '\\' || path[2] == '/');
    }

    private static string? GetWindowsDrivePrefix(string path)
    {
        var normalized = path.Trim().Trim('"');
        if (!IsAbsoluteWindowsPath(normalized))
            return null;

        // Returns only "C:", without separator, since callers append a path that starts with one.
        return normalized[..2];
    }

    private static string TrimLeadingNonPathCharacters(string path)
    {
        var index = 0;
        // Stops at the first letter, digit, slash or colon; an all-junk input becomes empty.
        while (index < path.Length && !char.IsLetterOrDigit(path[index]) && path[index] is not '\\' and not '/' and not ':')
            index++;

        return index == 0
            ? path
            : path[index..];
    }

    private static string CollapseMalformedDrivePrefix(string path)
    {
        if (path.Length >= 4
            && char.IsLetter(path[0])
            && path[1] == ':'
            && path[2] == ':'
            && (path[3] == '\\' || path[3] == '/'))
        {
            // The second colon is dropped and the separator kept.
            return path[0] + ":" + path[3..];
        }

        if (path.Length >= 3
            && char.IsLetter(path[0])
            && (path[1] == '\\' || path[1] == '/'))
        {
            // Only when the second character is a separator, so "Cx" is left alone.
            return path[0] + ":" + path[1..];
        }

        return path;
    }

    private static bool LooksLikeFilePath(string path)
    {
        var fileName = Path.GetFileName(path);
        // A trailing separator marks a directory even when the name contains a dot.
        return !string.IsNullOrWhiteSpace(fileName)
               && fileName.Contains('.', StringComparison.Ordinal)
               && !path.EndsWith(Path.DirectorySeparatorChar)
               && !path.EndsWith(Path.AltDirectorySeparatorChar);
    }
}
