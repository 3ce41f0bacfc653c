/*
 * Checks VersionChecker's verdict for three installed versions against the in-process update
 * manifest. It also checks that UpdateExecutor downloads the installer and starts it with update
 * arguments. CheckAsync supplies the installed version through the delegate that VersionChecker
 * takes.
 */
using Microsoft.AspNetCore.Builder;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Networking.XplaneAdapter.Types;
using Quamerio.Miretro.Updates;
using Semver;
using Servers;

namespace mireTro.Tests;

/// <summary>
/// The client's update check and its hand-over to the installer, against the stand-in update
/// server (manifest 1.1.0, minimum 1.0.0).
/// </summary>
public class UpdateTests : IAsyncLifetime
{
    private readonly Downloader _downloader = new();
    private WebApplication _servers = null!;
    private AppConfigurationProvider _provider = null!;

    public async Task InitializeAsync()
    {
        _servers = await HttpServices.StartAsync(0);
        _provider = new AppConfigurationProvider(_downloader) { ConfigurationUrl = HttpServices.BaseUrl(_servers) + "/configuration.json" };
        await _provider.Initialize();
    }

    public async Task DisposeAsync() => await _servers.DisposeAsync();

    private Task<UpdateCheckResult> CheckAsync(string installed)
        => new VersionChecker(_provider, new MiretroConfig(), _downloader, () => SemVersion.Parse(installed)).CheckForUpdatesAsync();

    [Fact]
    public async Task ManifestDecidesNewerSameOrMandatory()
    {
        // With 1.1.0 available and 1.0.0 the minimum: 1.0.0 is older but allowed, 1.1.0 is
        // current, and 0.9.0 is below the minimum.
        Assert.Equal(UpdateStatus.UpdateAvailable, (await CheckAsync("1.0.0")).Status);
        Assert.Equal(UpdateStatus.NoUpdate, (await CheckAsync("1.1.0")).Status);
        Assert.Equal(UpdateStatus.MandatoryUpdate, (await CheckAsync("0.9.0")).Status);
    }

    [Fact]
    public async Task UpdateNowStartsTheCheckedInstallerInUpdateMode()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var arguments = Path.Combine(folder, "arguments.txt");
        UpdateRoutes.InstallerFile = Path.Combine(folder, "installer.sh");
        // The served installer is a shell script that writes the arguments it was started with
        // into arguments.txt.
        File.WriteAllText(UpdateRoutes.InstallerFile, $"#!/bin/sh\necho \"$@\" > '{arguments}'\n");
        var result = await CheckAsync("1.0.0");

        await new UpdateExecutor(_downloader, _provider, new MiretroConfig())
            .DownloadAndLaunchAsync(result.ChannelInfo!, new PluginReloadCapability(true, 49152, 411, null));

        // The installer runs on its own, so this polls for up to 100 × 50 ms = 5 seconds for its
        // output.
        for (var i = 0; i < 100 && !File.Exists(arguments); i++)
            await Task.Delay(50);
        var line = File.ReadAllText(arguments).Trim();
        Assert.StartsWith("--update --channel stable --app-path ", line);
        // The endpoint carries the capability's port, 49152.
        Assert.EndsWith("--plugin-endpoint 127.0.0.1:49152", line);
    }
}
