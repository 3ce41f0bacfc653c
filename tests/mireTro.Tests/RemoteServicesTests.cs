/*
 * Starts the in-process HTTP services on a free port before each test, points an
 * AppConfigurationProvider at their configuration.json and initializes it. The tests then check
 * two services that read that configuration (type codes and METARs) and a configuration download
 * that fails. All three share the one Downloader.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Networking.TypeCodes;
using Quamerio.Miretro.Weather;
using Servers;

namespace mireTro.Tests;

/// <summary>
/// The client's start-up services against the stand-in HTTP services, started in-process.
/// </summary>
public class RemoteServicesTests : IAsyncLifetime
{
    private readonly Downloader _downloader = new();
    private WebApplication _servers = null!;
    private AppConfigurationProvider _provider = null!;

    public async Task InitializeAsync()
    {
        // Port 0 leaves the choice of port to the system, so the configuration URL is built from
        // the running app afterwards.
        _servers = await HttpServices.StartAsync(0);
        _provider = new AppConfigurationProvider(_downloader)
        {
            ConfigurationUrl = HttpServices.BaseUrl(_servers) + "/configuration.json"
        };
        await _provider.Initialize();
    }

    public async Task DisposeAsync() => await _servers.DisposeAsync();

    [Fact]
    public async Task UnreachableConfigurationFailsInitialize()
    {
        // Binding to port 0 and then stopping gives a loopback port with no listener, so the
        // request is refused and Initialize throws HttpRequestException.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();

        var provider = new AppConfigurationProvider(_downloader) { ConfigurationUrl = $"http://127.0.0.1:{port}/configuration.json" };
        await Assert.ThrowsAsync<HttpRequestException>(provider.Initialize);
    }

    [Fact]
    public async Task TypeCodesAreDownloadedKeptAndListed()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // Set before the database is created, so TypeCodes.json is written into this new folder
        // and can be checked there.
        PathProvider.SetAppDataPath(folder);

        var database = new TypeCodesDatabase(_provider, _downloader);
        await database.DownloadTypeCodes();

        Assert.Contains(database.GetAll(), t => t is { TypeCode: "B738", Manufacturer: "BOEING" });
        Assert.True(File.Exists(Path.Combine(folder, "TypeCodes.json")));
    }

    [Fact]
    public async Task MetarIsReceivedAndUnknownStationIsNotFound()
    {
        var published = new List<string>();
        using var subscription = EventBus.Instance.Subscribe<MetarReceived>(e => published.Add(e.Metar));
        var repository = new MetarRepository(_provider, _downloader);

        var metar = await repository.RequestMetar("EDDF");
        var unknown = await repository.RequestMetar("ZZZZ");

        Assert.StartsWith("EDDF ", metar);
        Assert.Equal("No METAR found for ZZZZ.", unknown);
        // Only the found METAR is published; the not-found text for ZZZZ is returned but never
        // reaches the subscriber.
        Assert.Equal([metar], published);
    }
}
