using Serilog;

namespace mireTro.Installer.Io;

/// <summary>
/// Finds and removes the older desktop client, which lived in a system-wide folder of its own
/// (Program Files on Windows, /Applications on macOS, /opt on Linux).
/// </summary>
public static class LegacyDesktopClientCleaner
{
    public static LegacyDesktopClientInstallation? Detect()
    {
        if (OperatingSystem.IsWindows())
        {
            // Program Files is tried before Program Files (x86); the first folder holding
            // mireTro.exe wins.
            foreach (var folder in new[] { Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86 })
            {
                var root = Path.Combine(Environment.GetFolderPath(folder), "mireTro");
                var app = Path.Combine(root, "mireTro.exe");
                if (File.Exists(app))
                    return new LegacyDesktopClientInstallation(LegacyDesktopClientPlatform.Windows, root, app, root);
            }
        }
        else if (OperatingSystem.IsMacOS())
        {
            const string app = "/Applications/mireTro.app";
            // The bundle is a directory, so it serves as install root and application path alike.
            if (Directory.Exists(app))
                return new LegacyDesktopClientInstallation(LegacyDesktopClientPlatform.MacOS, app, app, app);
        }
        else if (OperatingSystem.IsLinux())
        {
            const string root = "/opt/mireTro";
            var app = Path.Combine(root, "mireTro");
            if (File.Exists(app))
                return new LegacyDesktopClientInstallation(LegacyDesktopClientPlatform.Linux, root, app, root);
        }

        return null;
    }

    public static async Task RemoveDetectedAsync(Action<string> status)
    {
        // Detects again at call time, so a client already gone makes this return without doing
        // anything.
        var installation = Detect();
        if (installation is null)
            return;

        status("Removing the legacy mireTro desktop client...");
        Log.Information("Removing legacy desktop client at {Path}", installation.InstallRoot);
        // Deletes on the thread pool so the caller is not blocked; a failed delete surfaces as an
        // exception from the awaited task.
        await Task.Run(() => Directory.Delete(installation.InstallRoot, recursive: true));
    }
}
