/*
 * Builds the client's ServiceProvider for each test with PathProvider on a temp folder. That
 * folder holds plugins/ExamplePlugin with ExamplePlugin.dll copied from the test output, and a
 * text file named Broken.dll. Setup starts the servers, initializes the configuration and sets
 * credentials on the container's IMiretroConfig. One test loads the plugins, connects through
 * PluginBroker, and polls posted messages for the example plugin's output. The other checks that
 * the broker throws when neither the simulator nor the network is ready.
 */
extern alias simulator;
using System.Collections.Concurrent;
using Avalonia.Headless.XUnit;
using Microsoft.AspNetCore.Builder;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Container;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.PluginSdk;
using Quamerio.Miretro.PluginSdk.Exceptions;
using Servers;
using SimulatorStandIn = simulator::Simulator.SimulatorStandIn;

namespace mireTro.Tests;

/// <summary>
/// The example plugin loaded from a plugins folder by the client's own composition, against the
/// stand-in servers and the simulator stand-in.
/// </summary>
public class PluginTests : IAsyncLifetime
{
    /// <summary>
    /// Created with the test instance, so each test has its own container. DisposeAsync disposes it
    /// before the servers.
    /// </summary>
    private readonly ServiceProvider _container = new();
    private WebApplication _servers = null!;

    public async Task InitializeAsync()
    {
        var data = Directory.CreateTempSubdirectory().FullName;
        PathProvider.SetAppDataPath(data);
        // PluginsFolderPath is read only after the data path has been set.
        var pluginFolder = Directory.CreateDirectory(Path.Combine(PathProvider.PluginsFolderPath, "ExamplePlugin")).FullName;
        File.Copy(Path.Combine(AppContext.BaseDirectory, "ExamplePlugin.dll"), Path.Combine(pluginFolder, "ExamplePlugin.dll"));
        // Plain text under a .dll name, so it cannot load as an assembly.
        File.WriteAllText(Path.Combine(pluginFolder, "Broken.dll"), "not an assembly");

        _servers = await HttpServices.StartAsync(0);
        var configuration = _container.GetService<IAppConfigurationProvider>();
        configuration.ConfigurationUrl = HttpServices.BaseUrl(_servers) + "/configuration.json";
        await configuration.Initialize();
        // These credentials are what the broker's connect logs in with later.
        var config = _container.GetService<IMiretroConfig>();
        (config.UserId, config.PasswordDecrypted, config.Name) = ("1000001", "secret1", "Test Pilot");
    }

    public async Task DisposeAsync()
    {
        _container.Dispose();
        await _servers.DisposeAsync();
    }

    [AvaloniaFact]
    public async Task ExamplePluginIsLoadedAndActsOnConnect()
    {
        var posted = new ConcurrentQueue<string>();
        using var postedSub = EventBus.Instance.Subscribe<MessagePosted>(e => posted.Enqueue(e.Message));
        using var simulator = new SimulatorStandIn(0, TextWriter.Null);
        // The port is set before the broker is resolved and the plugins are loaded.
        _container.GetService<IMiretroConfig>().XplanePort = simulator.Port;
        var broker = _container.GetService<PluginBroker>();

        // The broken file beside the plugin is logged and skipped.
        _container.GetService<IPluginManager>().LoadPlugins();
        await SimulatorLinkTests.WaitUntil(() => _container.GetService<IXplaneAdapter>().IsXplaneConnected);

        broker.RequestConnect("AB12", "C172", "");
        await SimulatorLinkTests.WaitUntil(() => posted.Contains("Example plugin: connected as AB12"), 10);
        await SimulatorLinkTests.WaitUntil(() => posted.Any(m => m.StartsWith("Example plugin: METAR EGLL")), 10);
        // A second connect while connected throws AlreadyConnectedException.
        Assert.Throws<AlreadyConnectedException>(() => broker.RequestConnect("AB12", "C172", ""));
        _container.GetService<INetworkManager>().Disconnect();
    }

    [AvaloniaFact]
    public void BrokerRefusesWhatTheSimulatorOrNetworkIsNotReadyFor()
    {
        // No simulator runs and no network session exists in this test. Connect and ident throw
        // SimNotReadyException, while METAR and radio requests throw NotConnectedException.
        var broker = _container.GetService<PluginBroker>();
        Assert.Throws<SimNotReadyException>(() => broker.RequestConnect("AB12", "C172", ""));
        Assert.Throws<SimNotReadyException>(() => broker.SquawkIdent());
        Assert.Throws<NotConnectedException>(() => broker.RequestMetar("EGLL"));
        Assert.Throws<NotConnectedException>(() => broker.SendRadioMessage("hello"));
    }
}
