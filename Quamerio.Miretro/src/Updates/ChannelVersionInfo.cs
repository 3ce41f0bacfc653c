/*
 * Records for one channel's release: version strings, a mandatory flag, notes, per-platform
 * installer assets (each nullable, with URL and checksum) and per-platform client package strings.
 */
#nullable enable
namespace Quamerio.Miretro.Updates;

public record ChannelVersionInfo(
    string Version,
    string MinimumVersion,
    bool Mandatory,
    string ReleaseNotes,
    PlatformAssets Installer,
    ClientPackages ClientPackage,
    PluginPackages PluginPackage);

public record PlatformAssets(InstallerAsset? Windows, InstallerAsset? Macos, InstallerAsset? Linux);

public record InstallerAsset(string Url, string Checksum);

public record ClientPackages(string Windows, string Macos, string Linux);
