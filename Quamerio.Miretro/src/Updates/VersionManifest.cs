/*
 * Version manifest with stable channel info and optional beta info.
 */
namespace Quamerio.Miretro.Updates;

public record VersionManifest(
    ChannelVersionInfo Stable,
    ChannelVersionInfo? Beta);
