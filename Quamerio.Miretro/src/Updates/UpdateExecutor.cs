/*
 * Downloads the platform installer listed in a channel's version info, checks its SHA-256 against
 * the manifest checksum, and starts it with command-line arguments. DownloadAndLaunchAsync serves
 * app updates and DownloadAndLaunchCslAsync the CSL installer. The two differ only in the
 * arguments and label they pass and in where status text goes. Both run through
 * DownloadAndLaunchCoreAsync, which downloads, verifies, marks the file executable outside
 * Windows, and then launches it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Serilog;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Networking.XplaneAdapter.Types;
using Quamerio.Miretro.Ui.MessagesArea;

namespace Quamerio.Miretro.Updates;

/// <summary>
/// Implements <c>IUpdateExecutor</c>. Downloads the SetupWizard, verifies the checksum, and launches it
/// with a pre-selected mode.
/// </summary>
public class UpdateExecutor : IUpdateExecutor
{
    private readonly IDownloader _downloader;
    private readonly IAppConfigurationProvider _appConfigurationProvider;
    private readonly IMiretroConfig _miretroConfig;

    public UpdateExecutor(
        IDownloader downloader,
        IAppConfigurationProvider appConfigurationProvider,
        IMiretroConfig miretroConfig)
    {
        _downloader = downloader;
        _appConfigurationProvider = appConfigurationProvider;
        _miretroConfig = miretroConfig;
    }

    /// <summary>
    /// Downloads the SetupWizard and launches it in update mode for the current channel.
    /// <paramref name="pluginReload"/> is the plugin's hot-reload capability, or null if it is unavailable;
    /// when supported, its port is passed to the wizard as the plugin endpoint.
    /// </summary>
    public async Task DownloadAndLaunchAsync(ChannelVersionInfo channelInfo, PluginReloadCapability? pluginReload = null)
    {
        // Any channel other than Beta maps to "stable". For example, with Beta and an app path of
        // /opt/app, the arguments begin: --update --channel beta --app-path "/opt/app", and
        // --manifest-url is appended when a URL is configured.
        var channel = _miretroConfig.ReleaseChannel == UpdateChannel.Beta ? "beta" : "stable";
        var manifestUrl = _appConfigurationProvider.ConfigurationUrl;
        // When ProcessPath is null, the empty string causes the --app-path argument to be left out
        // below.
        var appPath = Environment.ProcessPath ?? string.Empty;
        var launchArgs = $"--update --channel {channel}";
        if (!string.IsNullOrWhiteSpace(appPath)) launchArgs += $" --app-path \"{appPath}\"";
        if (!string.IsNullOrWhiteSpace(manifestUrl)) launchArgs += $" --manifest-url \"{manifestUrl}\"";

        // Hot reload needs both IsSupported and a positive port. A null capability, an unsupported
        // one, or port 0 goes to the else branch. That branch logs the capability's reason, or "no
        // plugin connection" when there is none.
        if (pluginReload is { IsSupported: true, Port: > 0 })
        {
            launchArgs += $" --plugin-endpoint 127.0.0.1:{pluginReload.Port}";
            Log.Information(
                "Plugin hot reload will be attempted: X-Plane SDK version {SdkVersion}, plugin port {Port}",
                pluginReload.XplaneSdkVersion, pluginReload.Port);
        }
        else
        {
            Log.Information(
                "Plugin hot reload will not be used; X-Plane must be closed to update the plugin. Reason: {Reason}",
                pluginReload?.UnavailableReason ?? "no plugin connection");
        }

        // Status text for an update goes to the startup status event, while the CSL path below
        // sends it as Info notifications.
        await DownloadAndLaunchCoreAsync(
            channelInfo,
            launchArgs,
            "update",
            status => EventBus.Instance.Publish(new StartupStatusChanged(status)));
    }

    /// <summary>
    /// Runs the same download, verify and launch steps with only --csl as arguments, so no channel,
    /// app path or plugin endpoint is passed.
    /// </summary>
    public Task DownloadAndLaunchCslAsync(ChannelVersionInfo channelInfo)
        => DownloadAndLaunchCoreAsync(
            channelInfo,
            "--csl",
            "CSL installer",
            status => EventBus.Instance.Notify(status, MessageType.Info));

    internal static InstallerAsset GetPlatformAsset(ChannelVersionInfo channelInfo)
    {
        // The asset for the running platform; a null entry throws before any download starts.
        var asset = OperatingSystem.IsWindows() ? channelInfo.Installer.Windows
            : OperatingSystem.IsMacOS() ? channelInfo.Installer.Macos
            : channelInfo.Installer.Linux;
        return asset
            ?? throw new ApplicationException("No installer asset available for the current platform.");
    }

    internal static void VerifyChecksum(string filePath, string expectedChecksum)
    {
        // Only checksums prefixed "sha256:" in any case are accepted. The hex after the prefix and
        // the computed hash are both lowercased, so "sha256:ABCD..." matches a file whose hash is
        // abcd...; any other difference throws CryptographicException.
        if (!expectedChecksum.StartsWith("sha256:", StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException($"Unsupported checksum format: {expectedChecksum}");

        var expectedHex = expectedChecksum["sha256:".Length..].ToLowerInvariant();
        using var sha256 = SHA256.Create();
        using var fileStream = File.OpenRead(filePath);
        var actualHex = Convert.ToHexString(sha256.ComputeHash(fileStream)).ToLowerInvariant();

        if (actualHex != expectedHex)
            throw new CryptographicException(
                $"Checksum mismatch for downloaded installer.\r\n" +
                $"Expected: {expectedHex}\r\n" +
                $"Actual:   {actualHex}");

        Log.Information("Checksum verified OK");
    }

    private async Task DownloadAndLaunchCoreAsync(
        ChannelVersionInfo channelInfo,
        string launchArgs,
        string label,
        Action<string> onStatus)
    {
        var asset = GetPlatformAsset(channelInfo);
        // Both entry points download to this one fixed path in the temp folder.
        var setupWizardPath = Path.Combine(Path.GetTempPath(), "mireTro.Installer.exe");

        Log.Information("Downloading SetupWizard from {Url}", asset.Url);
        onStatus($"Downloading {label}...");
        // Progress<int> reports percentages through onStatus; for example, 40 becomes "Downloading
        // update... 40%".
        var progress = new Progress<int>(p => onStatus($"Downloading {label}... {p}%"));
        await _downloader.DownloadFileAsync(asset.Url, setupWizardPath, progress);
        Log.Information("Download complete. Verifying checksum...");
        onStatus($"Verifying {label}...");

        // Verification runs before the file is made executable or started, so a mismatched
        // download throws and is never launched.
        VerifyChecksum(setupWizardPath, asset.Checksum);
        // Outside Windows the downloaded file runs only once it is marked executable.
        if (!OperatingSystem.IsWindows())
            File.SetUnixFileMode(setupWizardPath, File.GetUnixFileMode(setupWizardPath) | UnixFileMode.UserExecute);

        Log.Information("Launching SetupWizard: {Path} {Args}", setupWizardPath, launchArgs);
        // UseShellExecute has the operating system open the file. The method returns once the
        // process is started and does not wait for the wizard to exit.
        Process.Start(new ProcessStartInfo
        {
            FileName = setupWizardPath,
            Arguments = launchArgs,
            UseShellExecute = true
        });
    }
}
