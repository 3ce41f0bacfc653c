/*
 * Decides whether the running app needs updating. It downloads the version manifest, picks the
 * Beta or Stable entry for the configured channel, and compares semantic versions.
 * CheckForUpdatesAsync returns NoUpdate when the channel entry is missing or either version string
 * fails to parse. It returns MandatoryUpdate when the installed version is below the minimum or
 * differs from a mandatory target, UpdateAvailable when it is simply older, and NoUpdate
 * otherwise. The installed version comes from a supplied function, by default the entry assembly's
 * informational version.
 */
using System;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Threading.Tasks;
using Semver;
using Serilog;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Io;

namespace Quamerio.Miretro.Updates;

/// <summary>
/// Implements <c>IVersionChecker</c>. Fetches the version file for the current release channel and
/// compares the installed app version to determine whether an update is required or available.
/// </summary>
public class VersionChecker : IVersionChecker
{
    private readonly IAppConfigurationProvider _appConfigurationProvider;
    private readonly IMiretroConfig _miretroConfig;
    private readonly IDownloader _downloader;
    /// <summary>
    /// Supplies the installed version; the public constructor passes GetCurrentVersion.
    /// </summary>
    private readonly Func<SemVersion> _currentVersionProvider;

    public VersionChecker(
        IAppConfigurationProvider appConfigurationProvider,
        IMiretroConfig miretroConfig,
        IDownloader downloader)
        : this(appConfigurationProvider, miretroConfig, downloader, GetCurrentVersion)
    {
    }

    // Test seam: allows the current app version to be supplied directly.
    internal VersionChecker(
        IAppConfigurationProvider appConfigurationProvider,
        IMiretroConfig miretroConfig,
        IDownloader downloader,
        Func<SemVersion> currentVersionProvider)
    {
        _appConfigurationProvider = appConfigurationProvider;
        _miretroConfig = miretroConfig;
        _downloader = downloader;
        _currentVersionProvider = currentVersionProvider;
    }

    public async Task<UpdateCheckResult> CheckForUpdatesAsync()
    {
        Log.Information("Checking for updates (channel: {Channel})", _miretroConfig.ReleaseChannel);

        var json = await _downloader.DownloadStringAsync(_appConfigurationProvider.VersionUrl);
        // A manifest that deserializes to null throws instead of producing a result, and download
        // or JSON errors are not caught here either.
        var manifest = JsonSerializer.Deserialize(json, SourceGenerationContext.NewDefault.VersionManifest)
                       ?? throw new ApplicationException("Failed to deserialize version manifest.");

        var channelInfo = _miretroConfig.ReleaseChannel == UpdateChannel.Beta
            ? manifest.Beta
            : manifest.Stable;

        // A missing channel entry yields NoUpdate with no channel info, leaving callers nothing to
        // download.
        if (channelInfo == null)
        {
            Log.Warning("No version info found in manifest for channel {Channel}", _miretroConfig.ReleaseChannel);
            return new UpdateCheckResult(UpdateStatus.NoUpdate, null);
        }

        var currentVersion = _currentVersionProvider();

        Log.Information(
            "Current version: {Current}, target: {Latest}, minimum: {Min}",
            currentVersion, channelInfo.Version, channelInfo.MinimumVersion);

        // A bad Version or MinimumVersion string is not treated as an error. It ends the check
        // with NoUpdate, still carrying the channel info.
        if (!SemVersion.TryParse(channelInfo.Version, SemVersionStyles.Any, out var latestVersion))
        {
            Log.Warning("Could not parse latest version string: {Version}", channelInfo.Version);
            return new UpdateCheckResult(UpdateStatus.NoUpdate, channelInfo);
        }

        if (!SemVersion.TryParse(channelInfo.MinimumVersion, SemVersionStyles.Any, out var minimumVersion))
        {
            Log.Warning("Could not parse minimum version string: {Version}", channelInfo.MinimumVersion);
            return new UpdateCheckResult(UpdateStatus.NoUpdate, channelInfo);
        }

        // ComparePrecedence ignores build metadata. A negative result means the installed version
        // is older than the target, zero means equal, and positive means newer.
        var vsLatest = SemVersion.ComparePrecedence(currentVersion, latestVersion);

        // Installed version is below the minimum — always a mandatory forced install
        if (SemVersion.ComparePrecedence(currentVersion, minimumVersion) < 0)
        {
            // Installed 1.2.0 with minimum 1.3.0 returns MandatoryUpdate whatever the target or
            // the Mandatory flag, because this test runs first.
            Log.Warning("Current version {Current} is below minimum {Min}; forcing update", currentVersion, minimumVersion);
            return new UpdateCheckResult(UpdateStatus.MandatoryUpdate, channelInfo);
        }

        // Manifest explicitly requires this exact version and we don't have it — force install
        if (channelInfo.Mandatory && vsLatest != 0)
        {
            // Because the test is inequality, a mandatory target below the installed version also
            // forces an install: installed 1.5.0, target 1.4.0 and Mandatory set return
            // MandatoryUpdate.
            Log.Warning("Manifest requires version {Target}; installed version is {Current}; forcing install", latestVersion, currentVersion);
            return new UpdateCheckResult(UpdateStatus.MandatoryUpdate, channelInfo);
        }

        // A newer version is available
        if (vsLatest < 0)
        {
            // For example, installed 1.4.0, target 1.5.0 and Mandatory unset return
            // UpdateAvailable.
            var status = channelInfo.Mandatory ? UpdateStatus.MandatoryUpdate : UpdateStatus.UpdateAvailable;
            Log.Information("Update available: {Latest} (mandatory: {Mandatory})", latestVersion, channelInfo.Mandatory);
            return new UpdateCheckResult(status, channelInfo);
        }

        Log.Information("No update required");
        // Reached when the installed version meets the minimum and either equals the target or is
        // newer with Mandatory unset.
        return new UpdateCheckResult(UpdateStatus.NoUpdate, channelInfo);
    }

    private static SemVersion GetCurrentVersion()
    {
        // InformationalVersion may include build metadata as "1.2.0+sha.abc123"; strip it for comparison.
        // Fall back to 0.0.0 if everything fails.
        var raw = Assembly.GetEntryAssembly()
                      ?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()
                      ?.InformationalVersion
                  ?? "0.0.0";

        var plusIndex = raw.IndexOf('+', StringComparison.Ordinal);
        if (plusIndex >= 0) raw = raw[..plusIndex];

        // A string that still fails to parse yields 0.0.0, which is below any minimum above 0.0.0,
        // so such a build gets MandatoryUpdate.
        return SemVersion.TryParse(raw, SemVersionStyles.Any, out var v) ? v : SemVersion.Parse("0.0.0", SemVersionStyles.Any);
    }
}
