/*
 * One package string per platform: Windows, macOS and Linux.
 */
namespace Quamerio.Miretro.Updates;

public record PluginPackages(
    string Windows,
    string Macos,
    string Linux);
