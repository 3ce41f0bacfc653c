/*
 * Drives ConnectDialogViewModel.ConnectCommand with a real TypeCodesDatabase, NetworkManager and
 * XplaneAdapter against the HttpServices servers. ConfirmConnectAsync records each question's
 * title in _asked and answers with the local answer flag. The test therefore reads which questions
 * were asked from _asked, and whether the connect went through from config.RecentConnection. The
 * steps run in a fixed order: no simulator, a lower-case callsign, an unknown type code declined,
 * then the same type code accepted.
 */
extern alias simulator;
using Microsoft.AspNetCore.Builder;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Networking.TypeCodes;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Ui.Connect;
using Servers;
using SimulatorStandIn = simulator::Simulator.SimulatorStandIn;

namespace mireTro.Tests;

/// <summary>
/// The connect dialog's rules, with the type codes, network and simulator link of the stand-ins.
/// </summary>
public class ConnectDialogTests : IAsyncLifetime
{
    /// <summary>
    /// Titles are kept in the order they are asked, and the assertions compare the whole list.
    /// </summary>
    private readonly List<string> _asked = [];
    private WebApplication _servers = null!;
    private AppConfigurationProvider _provider = null!;

    public async Task InitializeAsync()
    {
        PathProvider.SetAppDataPath(Directory.CreateTempSubdirectory().FullName);
        _servers = await HttpServices.StartAsync(0);
        // The provider is built and initialized once per test. Both the type codes and the network
        // manager read from it.
        _provider = new AppConfigurationProvider(new Downloader()) { ConfigurationUrl = HttpServices.BaseUrl(_servers) + "/configuration.json" };
        await _provider.Initialize();
    }

    public async Task DisposeAsync() => await _servers.DisposeAsync();

    [Fact]
    public async Task ConnectRefusesWithoutSimulatorChecksCallsignAndAsksAboutAnUnknownTypeCode()
    {
        // The probe only picks a port and is disposed at once, so the first connect runs with
        // nothing opened on that port. A later SimulatorStandIn opens on the same port.
        int port;
        using (var probe = new SimulatorStandIn(0, TextWriter.Null))
            port = probe.Port;
        var config = new MiretroConfig
        {
            UserId = "1000001", PasswordDecrypted = "secret1", Name = "Alice Pilot", XplanePort = port,
            CaptureDeviceId = "standin-microphone", HeadsetDeviceId = "standin-headset", SpeakerDeviceId = "standin-speakers"
        };
        var typeCodes = new TypeCodesDatabase(_provider, new Downloader());
        await typeCodes.DownloadTypeCodes();
        using var network = new NetworkManager(_provider, config, new AuthTokenManager(_provider, config), new ClientAuth());
        using var adapter = new XplaneAdapter(config);
        // Starts false, so the first type-code question is declined.
        var answer = false;
        var dialog = new ConnectDialogViewModel(typeCodes, network, adapter, config)
        {
            Callsign = "AB12", TypeCode = "ZZZZ", IsVisible = true,
            ConfirmConnectAsync = (_, title) => { _asked.Add(title); return Task.FromResult(answer); }
        };

        // No simulator: refused without a question.
        await dialog.ConnectCommand.ExecuteAsync(null);
        Assert.Empty(_asked);
        Assert.Null(config.RecentConnection);

        using var simulator = new SimulatorStandIn(port, TextWriter.Null);
        // The test waits until the adapter has read the simulator's aircraft code, since the
        // mismatch question later depends on it.
        await SimulatorLinkTests.WaitUntil(() => adapter.AircraftIcaoCode != null);

        // A lower-case callsign fails validation before any question is asked.
        dialog.Callsign = "ab12";
        await dialog.ConnectCommand.ExecuteAsync(null);
        Assert.Equal("Callsign may contain only letters and numbers.", dialog.CallsignValidationError);
        Assert.Empty(_asked);

        // ZZZZ is no known type code: declining the question stops the connect.
        dialog.Callsign = "AB12";
        await dialog.ConnectCommand.ExecuteAsync(null);
        // One question, declined, so the dialog stays visible and nothing is stored.
        Assert.Equal(["INVALID TYPE CODE"], _asked);
        Assert.True(dialog.IsVisible);
        Assert.Null(config.RecentConnection);

        // Accepting it, and that it differs from the simulator's Cessna, connects, with the
        // callsign as validated: trimmed.
        answer = true;
        dialog.Callsign = " AB12 ";
        await dialog.ConnectCommand.ExecuteAsync(null);
        // Accepting the type-code question leads on to the mismatch question, so this connect adds
        // two titles, in that order, after the earlier one.
        Assert.Equal(["INVALID TYPE CODE", "INVALID TYPE CODE", "TYPE CODE MISMATCH"], _asked);
        Assert.Equal("AB12", config.RecentConnection?.Callsign);
        await SimulatorLinkTests.WaitUntil(() => network.IsConnected);
        Assert.Equal("AB12", network.Callsign);
        // Disconnects before the using blocks dispose the network manager and the adapter.
        network.Disconnect();
    }
}
