/*
 * Creates and removes Windows .lnk shortcuts on the desktop, in the Start Menu and in the app-data
 * folder. Every creation goes through TryCreateAsync, which normalizes both paths, skips a missing
 * target, and runs a generated PowerShell script that drives the WScript.Shell COM object.
 * Failures there are logged as warnings and never thrown. Deletion works from fixed file names in
 * each location, and a folder is removed only once it is empty. Per-user and all-users Start Menu
 * folders are both cleaned. Each failed step is logged and skipped, so the remaining deletions
 * still run.
 */
using System.Runtime.Versioning;
using System.Text;
using ApplicationException = System.ApplicationException;
using Convert = System.Convert;
using Directory = System.IO.Directory;
using Encoding = System.Text.Encoding;
using Environment = System.Environment;
using Exception = System.Exception;
using File = System.IO.File;
using Path = System.IO.Path;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using Task = System.Threading.Tasks.Task;
using Log = Serilog.Log;

namespace mireTro.Installer.Io;

[SupportedOSPlatform("windows")]
public static class WindowsShortcut
{
    public static Task TryCreateDesktopAsync(string targetExePath)
    {
        var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        return TryCreateAsync(targetExePath, Path.Combine(desktop, "mireTro.lnk"), "desktop");
    }

    public static Task TryCreateStartMenuAsync(string targetExePath)
    {
        var start = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), "mireTro");
        // The shortcut's parent folder must exist before the shortcut is saved. This call sits
        // outside TryCreateAsync's try block, so a failure here reaches the caller instead of
        // being logged.
        Directory.CreateDirectory(start);
        return TryCreateAsync(targetExePath, Path.Combine(start, "mireTro.lnk"), "Start Menu");
    }

    public static Task TryCreateAppDataAsync(string targetExePath)
    {
        var shortcutPath = Path.Combine(PathProvider.AppDataPath, "mireTro.lnk");
        return TryCreateAsync(targetExePath, shortcutPath, "app-data launch");
    }

    public static Task TryCreateDebugAppDataAsync(string targetExePath)
    {
        var shortcutPath = Path.Combine(PathProvider.AppDataPath, "mireTro Debug.lnk");
        // "--debug" is stored as the shortcut's Arguments, so launching the shortcut starts the
        // same exe with that flag.
        return TryCreateAsync(targetExePath, shortcutPath, "app-data debug launch", "--debug", "Launch mireTro in debug mode");
    }

    public static Task TryCreateUninstallerAppDataAsync(string installerExePath)
    {
        var shortcutPath = Path.Combine(PathProvider.AppDataPath, "Uninstall mireTro.lnk");
        return TryCreateAsync(installerExePath, shortcutPath, "app-data uninstall", "--uninstall", "Uninstall mireTro");
    }

    /// <summary>
    /// Removes shortcuts from both the per-user and the all-users Start Menu, plus the older
    /// "mireTro for QUAMERIO" folder.
    /// </summary>
    public static void TryDeleteShortcutArtifacts()
    {
        // Desktop and app-data shortcuts are single files. Start Menu cleanup also covers
        // subfolders, for both the per-user and all-users roots.
        TryDeleteFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), "mireTro.lnk"));
        TryDeleteStartMenuArtifacts(Environment.SpecialFolder.Programs);
        TryDeleteStartMenuArtifacts(Environment.SpecialFolder.CommonPrograms);
        TryDeleteFile(Path.Combine(PathProvider.AppDataPath, "mireTro.lnk"));
        TryDeleteFile(Path.Combine(PathProvider.AppDataPath, "mireTro Debug.lnk"));
        TryDeleteFile(Path.Combine(PathProvider.AppDataPath, "Uninstall mireTro.lnk"));
    }

    /// <summary>
    /// Removes only the uninstall shortcuts and keeps the launch shortcuts. The two subfolders are
    /// then removed only if nothing else is left in them.
    /// </summary>
    public static void TryDeleteUninstallerStartMenuArtifacts()
    {
        TryDeleteUninstallerStartMenuArtifacts(Environment.SpecialFolder.Programs);
        TryDeleteUninstallerStartMenuArtifacts(Environment.SpecialFolder.CommonPrograms);
    }

    private static void TryDeleteStartMenuArtifacts(Environment.SpecialFolder specialFolder)
    {
        var folder = Environment.GetFolderPath(specialFolder);
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        TryDeleteFile(Path.Combine(folder, "mireTro.lnk"));
        TryDeleteFile(Path.Combine(folder, "Uninstall mireTro.lnk"));
        // Each subfolder is emptied of the known shortcut names first, so it can be removed when
        // nothing else is inside.
        TryDeleteStartMenuFolder(Path.Combine(folder, "mireTro"));
        TryDeleteStartMenuFolder(Path.Combine(folder, "mireTro for QUAMERIO"));
    }

    private static void TryDeleteUninstallerStartMenuArtifacts(Environment.SpecialFolder specialFolder)
    {
        var folder = Environment.GetFolderPath(specialFolder);
        if (string.IsNullOrWhiteSpace(folder))
        {
            return;
        }

        TryDeleteFile(Path.Combine(folder, "Uninstall mireTro.lnk"));
        TryDeleteFile(Path.Combine(folder, "Uninstall mireTro.lnk"));
        TryDeleteFile(Path.Combine(Path.Combine(folder, "mireTro"), "Uninstall mireTro.lnk"));
        TryDeleteFile(Path.Combine(Path.Combine(folder, "mireTro for QUAMERIO"), "Uninstall mireTro.lnk"));
        TryDeleteDirectoryIfEmpty(Path.Combine(folder, "mireTro"));
        TryDeleteDirectoryIfEmpty(Path.Combine(folder, "mireTro for QUAMERIO"));
    }

    /// <summary>
    /// Wraps the whole creation in a catch-all, so a shortcut problem never fails the surrounding
    /// install. The location label appears only in the log messages.
    /// </summary>
    private static async Task TryCreateAsync(
        string targetExePath,
        string shortcutPath,
        string locationLabel,
        string arguments = "",
        string? description = null)
    {
        try
        {
            // Paths are normalized before the existence check, so the check and the shortcut use
            // the same form of the path.
            targetExePath = PathProvider.NormalizeWindowsPath(targetExePath);
            shortcutPath = PathProvider.NormalizeWindowsPath(shortcutPath);

            if (!File.Exists(targetExePath))
            {
                Log.Warning(
                    "Skipping {Location} shortcut creation — target exe not found: {Path}",
                    locationLabel,
                    targetExePath);
                return;
            }

            // The working directory is the exe's own folder. GetDirectoryName gives null for a
            // root path, and the empty string then stands in.
            var workingDirectory = Path.GetDirectoryName(targetExePath) ?? string.Empty;
            await CreateShortcutAsync(shortcutPath, targetExePath, workingDirectory, arguments, description);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to create Windows {Location} shortcut (non-fatal)", locationLabel);
        }
    }

    private static async Task CreateShortcutAsync(
        string shortcutPath,
        string targetPath,
        string workingDirectory,
        string arguments,
        string? description)
    {
        // Every value is put inside single quotes with any inner quote doubled, so a path
        // containing an apostrophe cannot end the literal early. The ",0" suffix selects the first
        // icon inside the target exe.
        var lines = new[]
        {
            "$WshShell = New-Object -ComObject WScript.Shell",
            $"$Shortcut = $WshShell.CreateShortcut('{EscapePowerShellSingleQuotedString(shortcutPath)}')",
            $"$Shortcut.TargetPath = '{EscapePowerShellSingleQuotedString(targetPath)}'",
            $"$Shortcut.WorkingDirectory = '{EscapePowerShellSingleQuotedString(workingDirectory)}'",
            $"$Shortcut.Arguments = '{EscapePowerShellSingleQuotedString(arguments)}'",
            $"$Shortcut.IconLocation = '{EscapePowerShellSingleQuotedString(targetPath)},0'",
            $"$Shortcut.Description = '{EscapePowerShellSingleQuotedString(description ?? "mireTro QUAMERIO Pilot Client")}'",
            "$Shortcut.Save()",
        };

        var script = string.Join("\r\n", lines);
        // -EncodedCommand takes Base64 of UTF-16LE text, which Encoding.Unicode produces. This way
        // the multi-line script needs no quoting on the command line.
        var encoded = Convert.ToBase64String(Encoding.Unicode.GetBytes(script));

        using var process = new Process();
        process.StartInfo = new ProcessStartInfo
        {
            FileName = "powershell.exe",
            Arguments = $"-NoProfile -NonInteractive -ExecutionPolicy Bypass -EncodedCommand {encoded}",
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true,
            CreateNoWindow = true,
        };

        process.Start();
        await process.WaitForExitAsync();

        // Output is read only after a non-zero exit, with stdout used when stderr is blank. The
        // exception thrown here is caught and logged by TryCreateAsync.
        if (process.ExitCode != 0)
        {
            var stderr = await process.StandardError.ReadToEndAsync();
            if (string.IsNullOrWhiteSpace(stderr))
            {
                stderr = await process.StandardOutput.ReadToEndAsync();
            }

            throw new ApplicationException($"PowerShell shortcut creation failed with exit code {process.ExitCode}: {stderr}");
        }
    }

    private static string EscapePowerShellSingleQuotedString(string value)
    {
        // Doubling the quote is the only escape a single-quoted PowerShell string needs;
        // backslashes and $ stay literal.
        return value.Replace("'", "''", StringComparison.Ordinal);
    }

    private static void TryDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to delete shortcut file (non-fatal): {Path}", path);
        }
    }

    private static void TryDeleteStartMenuFolder(string shortcutDir)
    {
        TryDeleteFile(Path.Combine(shortcutDir, "mireTro.lnk"));
        TryDeleteFile(Path.Combine(shortcutDir, "Uninstall mireTro.lnk"));
        TryDeleteFile(Path.Combine(shortcutDir, "Uninstall mireTro.lnk"));
        TryDeleteDirectoryIfEmpty(shortcutDir);
    }

    private static void TryDeleteDirectoryIfEmpty(string shortcutDir)
    {
        try
        {
            // A folder holding any entry, such as a file the user added, is left in place.
            if (Directory.Exists(shortcutDir) && !Directory.EnumerateFileSystemEntries(shortcutDir).Any())
            {
                Directory.Delete(shortcutDir);
            }
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Failed to remove Start Menu shortcut directory (non-fatal): {Path}", shortcutDir);
        }
    }
}
