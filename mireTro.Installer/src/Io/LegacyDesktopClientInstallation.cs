/*
 * Groups a legacy desktop client's platform with its install, app and display paths.
 */
namespace mireTro.Installer.Io;

public sealed record LegacyDesktopClientInstallation(
    LegacyDesktopClientPlatform Platform,
    string InstallRoot,
    string AppPath,
    string DisplayPath);
