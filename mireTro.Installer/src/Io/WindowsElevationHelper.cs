/*
 * Answers two questions on Windows: whether this process already runs as administrator, and
 * whether removing a legacy install probably needs that. It can also restart the program elevated
 * through the shell's "runas" verb. The removal check reaches its write probe only after cheap
 * early exits. Its answer can decide whether the relaunch is attempted.
 */
using System.Runtime.Versioning;
using System.Security.Principal;

namespace mireTro.Installer.Io;

[SupportedOSPlatform("windows")]
public static class WindowsElevationHelper
{
    public static bool IsProcessElevated()
    {
        using var identity = WindowsIdentity.GetCurrent();
        var principal = new WindowsPrincipal(identity);
        return principal.IsInRole(WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Returns true only when all of these hold: a Windows install is given, the process is not
    /// elevated, its root exists, and writing a throwaway file there fails in a telling way. Every
    /// earlier exit answers false.
    /// </summary>
    public static bool LegacyRemovalLikelyRequiresElevation(LegacyDesktopClientInstallation? installation)
    {
        if (installation == null || installation.Platform != LegacyDesktopClientPlatform.Windows)
        {
            return false;
        }

        if (IsProcessElevated())
        {
            return false;
        }

        if (!Directory.Exists(installation.InstallRoot))
        {
            return false;
        }

        try
        {
            // A randomly named empty file is written and then deleted, so success proves the
            // folder is writable without touching any existing file.
            var probe = Path.Combine(installation.InstallRoot, Path.GetRandomFileName());
            File.WriteAllText(probe, string.Empty);
            File.Delete(probe);
            return false;
        }
        catch (UnauthorizedAccessException)
        {
            return true;
        }
        catch (IOException)
        {
            // An I/O error other than access denied is ambiguous, so the location decides: a root
            // under either Program Files folder counts as needing elevation.
            return IsProtectedWindowsLocation(installation.InstallRoot);
        }
    }

    /// <summary>
    /// Starts this program again through the "runas" verb with its original arguments plus the
    /// extra ones. False when it could not be started, including when the user declines the
    /// elevation prompt.
    /// </summary>
    public static bool RelaunchCurrentProcessElevated(params string[] extraArguments)
    {
        var processPath = Environment.ProcessPath;
        if (string.IsNullOrEmpty(processPath))
        {
            return false;
        }

        // Element 0 of the command line is the program itself and is skipped. Extra arguments
        // already present are dropped, e.g. original "a b" plus extra "b c" gives "a b c".
        var arguments = Environment.GetCommandLineArgs().Skip(1)
            .Concat(extraArguments.Where(a => !Environment.GetCommandLineArgs().Contains(a)));
        try
        {
            using var process = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
            {
                FileName = processPath,
                Arguments = string.Join(' ', arguments.Select(EscapeArgument)),
                UseShellExecute = true,
                Verb = "runas",
            });
            return process != null;
        }
        catch (System.ComponentModel.Win32Exception)
        {
            return false;
        }
    }

    private static bool IsProtectedWindowsLocation(string path)
    {
        // Trailing separators are trimmed so "C:\Program Files\" compares equal to the root
        // itself.
        var full = Path.GetFullPath(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        var programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
        var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        return IsUnderRoot(full, programFiles) || IsUnderRoot(full, programFilesX86);
    }

    private static bool IsUnderRoot(string path, string root)
    {
        if (string.IsNullOrWhiteSpace(root))
        {
            return false;
        }

        var normalizedRoot = Path.GetFullPath(root.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        // The appended separator stops a sibling such as "C:\Program Files Extra" from matching
        // "C:\Program Files"; the equality check still accepts the root itself.
        return path.StartsWith(normalizedRoot + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)
            || string.Equals(path, normalizedRoot, StringComparison.OrdinalIgnoreCase);
    }

    private static string EscapeArgument(string arg)
    {
        // Only arguments containing a space, tab or quote are wrapped in quotes, with any inner
        // quote written as \".
        if (arg.IndexOfAny([' ', '\t', '"']) < 0)
        {
            return arg;
        }

        return "\"" + arg.Replace("\"", "\\\"", StringComparison.Ordinal) + "\"";
    }
}
