/*
 * Registers the running installer as a per-user uninstaller on Windows. RegisterAsync copies the
 * executable into the app data folder, refreshes the shortcuts, and then writes an uninstall entry
 * under HKEY_CURRENT_USER. That entry runs the copy with an --uninstall argument. Unregister
 * removes the shortcuts and the registry key, logging rather than throwing if the key deletion
 * fails. GetDisplayVersion supplies the entry's version from the assembly's informational version,
 * or else from the process file's product version.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Microsoft.Win32;
using Serilog;

namespace mireTro.Installer.Io;

/// <summary>
/// Manages the Windows uninstaller integration: the stable uninstaller copy in
/// LocalAppData, the Add/Remove Programs registry entry, and the uninstaller shortcuts.
/// </summary>
[SupportedOSPlatform("windows")]
public static class WindowsUninstallerRegistration
{
    private const string UninstallKeyPath =
        @"Software\Microsoft\Windows\CurrentVersion\Uninstall\org.quamerio.miretro";

    /// <summary>
    /// Copies the running installer executable to a stable path, replaces the old
    /// Start Menu artifacts with the uninstaller shortcut, and creates the
    /// Add/Remove Programs entry.
    /// </summary>
    public static async Task RegisterAsync()
    {
        // A null ProcessPath becomes an empty string, which the next check rejects with a clear
        // error.
        var sourcePath = PathProvider.NormalizeWindowsPath(Environment.ProcessPath ?? string.Empty);
        if (string.IsNullOrWhiteSpace(sourcePath) || !File.Exists(sourcePath))
        {
            throw new ApplicationException(
                "Could not locate the running installer executable for uninstall registration.");
        }

        var targetPath = Path.Combine(PathProvider.AppDataPath, "mireTro-Installer.exe");

        Directory.CreateDirectory(PathProvider.AppDataPath);
        // The copy is skipped when the installer already runs from the target path, because
        // File.Copy onto the same file throws. The comparison ignores case because Windows paths
        // are case-insensitive.
        if (!string.Equals(sourcePath, targetPath, StringComparison.OrdinalIgnoreCase))
        {
            // File.Copy is synchronous, so it runs on the thread pool. Passing true replaces a
            // copy left by an earlier registration.
            await Task.Run(() => File.Copy(sourcePath, targetPath, true));
        }

        WindowsShortcut.TryDeleteUninstallerStartMenuArtifacts();

        // The shortcut and the registry entry both point at the copied path, so they don't depend
        // on where the installer was first launched from.
        await WindowsShortcut.TryCreateUninstallerAppDataAsync(targetPath);
        RegisterAddRemoveProgramsEntry(targetPath);
    }

    /// <summary>
    /// Removes Windows registry/Start Menu artifacts once the uninstaller is gone.
    /// </summary>
    public static void Unregister()
    {
        WindowsShortcut.TryDeleteUninstallerStartMenuArtifacts();

        try
        {
            using var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
            // With throwOnMissingSubKey set to false, unregistering twice does nothing. Any other
            // failure is only logged, so Unregister doesn't throw from this step.
            hkcu.DeleteSubKeyTree(UninstallKeyPath, throwOnMissingSubKey: false);
        }
        catch (Exception e)
        {
            Log.Warning(e, "Failed to remove Windows Add/Remove Programs entry for mireTro");
        }
    }

    private static void RegisterAddRemoveProgramsEntry(string installerPath)
    {
        var normalizedInstallerPath = PathProvider.NormalizeWindowsPath(installerPath);
        var uninstallCommand = $"\"{normalizedInstallerPath}\" --uninstall";
        // GetDirectoryName returns null for a root path, and the app data folder is used in that
        // case.
        var installLocation = Path.GetDirectoryName(PathProvider.InstalledClientPath)
            ?? PathProvider.AppDataPath;
        var displayVersion = GetDisplayVersion();
        // The installed client's icon is used once the client file exists, and the installer's own
        // icon until then.
        var displayIconPath = File.Exists(PathProvider.InstalledClientPath)
            ? PathProvider.InstalledClientPath
            : normalizedInstallerPath;

        using var hkcu = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Default);
        // CreateSubKey opens the key if it already exists, so registering again overwrites the
        // values in place.
        using var key = hkcu.CreateSubKey(UninstallKeyPath, writable: true)
            ?? throw new ApplicationException("Could not create Add/Remove Programs registry key for mireTro.");

        key.SetValue("DisplayName", "mireTro");
        key.SetValue("Publisher", "mireTro for QUAMERIO");
        key.SetValue("InstallLocation", installLocation);
        key.SetValue("DisplayIcon", displayIconPath);
        key.SetValue("UninstallString", uninstallCommand);
        key.SetValue("QuietUninstallString", uninstallCommand);
        // DWORD values of 1 for NoModify and NoRepair tell Windows to hide the Modify and Repair
        // actions for this entry.
        key.SetValue("NoModify", 1, RegistryValueKind.DWord);
        key.SetValue("NoRepair", 1, RegistryValueKind.DWord);

        if (!string.IsNullOrWhiteSpace(displayVersion))
        {
            key.SetValue("DisplayVersion", displayVersion);
        }
    }

    private static string GetDisplayVersion()
    {
        var infoVersion = typeof(WindowsUninstallerRegistration).Assembly
            .GetCustomAttributes(typeof(AssemblyInformationalVersionAttribute), inherit: false)
            .OfType<AssemblyInformationalVersionAttribute>()
            .FirstOrDefault()?.InformationalVersion;

        if (!string.IsNullOrWhiteSpace(infoVersion))
        {
            var separatorIndex = infoVersion.IndexOf('+', StringComparison.Ordinal);
            // Build metadata after '+' is dropped, so "1.4.2+abc123" becomes "1.4.2". A string
            // without '+', or with '+' at index 0, is returned unchanged.
            return separatorIndex > 0 ? infoVersion[..separatorIndex] : infoVersion;
        }

        // If there is no informational version, the product version of the running executable is
        // used, or an empty string, which leaves DisplayVersion unset.
        var fileVersionInfo = FileVersionInfo.GetVersionInfo(Environment.ProcessPath ?? string.Empty);
        return fileVersionInfo.ProductVersion ?? string.Empty;
    }
}
