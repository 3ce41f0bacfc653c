/*
 * Each test starts its own HttpServices servers and configuration provider, builds the
 * NetworkManager for user 1000001, and records four event types from the global EventBus into
 * _events. Tests drive the client by publishing events onto the bus and read the other side from
 * OtherPilot's queue of raw packets. Some tests also reach server objects through the servers'
 * service provider to expire tokens or kill a session. All results land in concurrent queues and
 * are polled with WaitUntil. DisposeAsync disposes the manager, then every subscription, simulator
 * and adapter, then the servers.
 */
extern alias simulator;
using System.Collections.Concurrent;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Quamerio.Miretro.CommandProcessing;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Networking.Aircraft;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Ui.MessagesArea;
using Quamerio.Miretro.Weather;
using Quamerio.Network;
using Servers;
using SimulatorStandIn = simulator::Simulator.SimulatorStandIn;

namespace mireTro.Tests;

/// <summary>
/// The network session against the network server stand-in, in-process on loopback. The client
/// under test is a NetworkManager (user 1000001, AB12); the other pilot (1000002, CD34) speaks the
/// protocol directly, since both managers would share the one event bus.
/// </summary>
public class NetworkTests : IAsyncLifetime
{
    /// <summary>
    /// The first two values are in hertz. Tuned to 122_800_000, the client is expected to send
    /// radio packets on 22800, which the other pilot also listens on. The other arguments are
    /// passed as they stand.
    /// </summary>
    private static readonly RadioStackState OnUnicom = new(122_800_000, 121_500_000, true, true, true, false, 100, 100, false, true, false);

    /// <summary>
    /// Holds every recorded event in arrival order. Tests check membership, and once the last
    /// element.
    /// </summary>
    private readonly ConcurrentQueue<object> _events = new();
    /// <summary>
    /// Holds more than bus subscriptions: Simulator() adds its adapter and SimulatorStandIn here,
    /// so everything is disposed together at teardown.
    /// </summary>
    private readonly List<IDisposable> _subscriptions = new();
    private WebApplication _servers = null!;
    private AppConfigurationProvider _provider = null!;
    private NetworkManager _manager = null!;

    public async Task InitializeAsync()
    {
        _servers = await HttpServices.StartAsync(0);
        _provider = new AppConfigurationProvider(new Downloader()) { ConfigurationUrl = HttpServices.BaseUrl(_servers) + "/configuration.json" };
        await _provider.Initialize();
        _manager = Manager("1000001", "secret1");
        Record<NetworkConnected>();
        Record<NetworkDisconnected>();
        Record<NetworkConnectionStateChanged>();
        Record<MessagePosted>();
    }

    public async Task DisposeAsync()
    {
        _manager.Dispose();
        _subscriptions.ForEach(s => s.Dispose());
        await _servers.DisposeAsync();
    }

    private NetworkManager Manager(string userId, string password)
    {
        // Each call builds a fresh config and AuthTokenManager, so the manager logs in with only
        // the given user id and password.
        var config = new MiretroConfig { UserId = userId, PasswordDecrypted = password, Name = "Test Pilot" };
        return new NetworkManager(_provider, config, new AuthTokenManager(_provider, config), new ClientAuth());
    }

    /// <summary>
    /// The simulator stand-in and the client's link to it, connected.
    /// </summary>
    private async Task<XplaneAdapter> Simulator()
    {
        var simulator = new SimulatorStandIn(0, TextWriter.Null);
        // The adapter is pointed at the port the simulator reports. It goes into the list before
        // the simulator, so it is disposed first.
        var adapter = new XplaneAdapter(new MiretroConfig { XplanePort = simulator.Port });
        _subscriptions.Add(adapter);
        _subscriptions.Add(simulator);
        await WaitUntil(() => adapter.IsXplaneConnected);
        return adapter;
    }

    /// <summary>
    /// Each published T is queued into _events until DisposeAsync disposes the subscription.
    /// </summary>
    private void Record<T>() where T : notnull => _subscriptions.Add(EventBus.Instance.Subscribe<T>(e => _events.Enqueue(e)));

    private static Task WaitUntil(Func<bool> condition) => SimulatorLinkTests.WaitUntil(condition);

    private async Task ConnectAb12()
    {
        // The callsign is given in lower case; tests expect the manager to report "AB12". Connect
        // can return before the session is up, so IsConnected is polled.
        await _manager.Connect("ab12", "B738", null, false);
        await WaitUntil(() => _manager.IsConnected);
    }

    /// <summary>
    /// The other pilot, logged in with its own token and listening on the given frequency.
    /// </summary>
    private async Task<(NetworkConnection Connection, ConcurrentQueue<Packet> Received)> OtherPilot(int listening)
    {
        var config = new MiretroConfig { UserId = "1000002", PasswordDecrypted = "secret2" };
        // The second user gets a token from the auth service the same way the client does, then
        // speaks the protocol on a raw NetworkConnection.
        var token = await new AuthTokenManager(_provider, config).GetAuthToken();
        var received = new ConcurrentQueue<Packet>();
        var connection = await NetworkConnection.ConnectAsync(_provider.NetworkServer);
        // The handler is attached before Start, and every packet is queued as it arrives.
        connection.PacketReceived += received.Enqueue;
        connection.Start();
        connection.Send(new Packet(PacketType.Login, "CD34", "1000002", token, "", "P", "A320", "", "Other Pilot"));
        connection.Send(new Packet(PacketType.Freq, "CD34", listening.ToString()));
        // The helper returns only after a Welcome packet has arrived, so later sends go to a
        // logged-in session.
        await WaitUntil(() => received.Any(p => p.Type == PacketType.Welcome));
        return (connection, received);
    }

    [Fact]
    public async Task ConnectsSeesControllersAndDisconnects()
    {
        var controllers = new ConcurrentQueue<AtcPositionReceived>();
        _subscriptions.Add(EventBus.Instance.Subscribe<AtcPositionReceived>(controllers.Enqueue));

        await ConnectAb12();
        Assert.Equal("AB12", _manager.Callsign);
        // The connected event carries the upper-cased callsign.
        Assert.Contains(new NetworkConnected("AB12", null, false, false), _events);
        await WaitUntil(() => controllers.Any(c => c is { From: "EDDF_TWR", Frequency: 19900 }));

        _manager.Disconnect();
        Assert.False(_manager.IsConnected);
        // Disconnect takes effect within the call: IsConnected is false and NetworkDisconnected is
        // the last event straight after it.
        Assert.IsType<NetworkDisconnected>(_events.Last());
    }

    [Fact]
    public async Task RadioMessagesGoBothWaysOnTheTunedFrequencyOnly()
    {
        var heard = new ConcurrentQueue<IncomingRadioMessageReceived>();
        _subscriptions.Add(EventBus.Instance.Subscribe<IncomingRadioMessageReceived>(heard.Enqueue));
        await ConnectAb12();
        // Tunes the client through the bus before the other pilot joins, so the outgoing message
        // goes on 22800.
        EventBus.Instance.Publish(new RadioStackStateChanged(OnUnicom));
        var (other, received) = await OtherPilot(22800);

        EventBus.Instance.Publish(new RadioMessageSent("AB12 taxiing to runway 25"));
        await WaitUntil(() => received.Any(p => p.Type == PacketType.Radio));
        // The radio packet's fields are the sender, the frequency in packet form, and the text.
        Assert.Equal(["AB12", "22800", "AB12 taxiing to runway 25"], received.Single(p => p.Type == PacketType.Radio).Fields);

        // Sent first, on a frequency the client isn't tuned to. Single would fail if this one were
        // delivered as well.
        other.Send(new Packet(PacketType.Radio, "CD34", "24000", "not heard"));
        other.Send(new Packet(PacketType.Radio, "CD34", "22800", "CD34 holding short"));
        await WaitUntil(() => !heard.IsEmpty);
        var message = heard.Single();
        Assert.Equal(("CD34", "CD34 holding short"), (message.From, message.Message));
        Assert.Equal([22800], message.Frequencies);
        other.Dispose();
    }

    [Fact]
    public async Task PrivateMessagesGoBothWays()
    {
        var messages = new ConcurrentQueue<PrivateMessageReceived>();
        _subscriptions.Add(EventBus.Instance.Subscribe<PrivateMessageReceived>(messages.Enqueue));
        await ConnectAb12();
        var (other, received) = await OtherPilot(22800);

        // The recipient is given in lower case and goes out as "CD34".
        EventBus.Instance.Publish(new PrivateMessageSent("cd34", "hello"));
        await WaitUntil(() => received.Any(p => p.Type == PacketType.Pm));
        Assert.Equal(["AB12", "CD34", "hello"], received.Single(p => p.Type == PacketType.Pm).Fields);

        other.Send(new Packet(PacketType.Pm, "CD34", "AB12", "hi there"));
        await WaitUntil(() => !messages.IsEmpty);
        Assert.Equal(new PrivateMessageReceived("CD34", "hi there"), messages.Single());
        other.Dispose();
    }

    [Fact]
    public async Task AtisRequestIsAnswered()
    {
        var atis = new ConcurrentQueue<ControllerAtisReceived>();
        _subscriptions.Add(EventBus.Instance.Subscribe<ControllerAtisReceived>(atis.Enqueue));
        await ConnectAb12();

        // The request goes through the bus, and the answer is expected as one event with two
        // lines.
        EventBus.Instance.Publish(new RequestControllerAtis("EDDF_ATIS"));
        await WaitUntil(() => !atis.IsEmpty);
        Assert.Equal("EDDF_ATIS", atis.Single().From);
        Assert.StartsWith("Frankfurt information Kilo", atis.Single().Lines[0]);
        Assert.Equal(2, atis.Single().Lines.Count);
    }

    [Fact]
    public async Task ListedPilotBecomesAPlaneInTheSimulator()
    {
        var planes = new ConcurrentQueue<PlaneAdded>();
        _subscriptions.Add(EventBus.Instance.Subscribe<PlaneAdded>(planes.Enqueue));
        // The aircraft manager is built on a connected adapter before the network connect, so it
        // sees the pilots the server lists.
        using var aircraft = new NetworkAircraftManager(await Simulator());

        await ConnectAb12();
        await WaitUntil(() => planes.Any(p => p.Callsign == "DLH4AB"));
        Assert.Equal("A320", aircraft.GetAircraft("DLH4AB")!.TypeCode);
    }

    [Fact]
    public async Task ExpiredTokenIsRefused()
    {
        // A negative lifetime makes every token the server issues already expired.
        _servers.Services.GetRequiredService<SignIn>().TokenLifetime = TimeSpan.FromSeconds(-1);

        await _manager.Connect("AB12", "B738", null, false);
        // Connect doesn't throw on refusal, so the test waits for the Disconnected state.
        await WaitUntil(() => _events.Contains(new NetworkConnectionStateChanged(NetworkConnectionStatus.Disconnected)));

        Assert.False(_manager.IsConnected);
        Assert.DoesNotContain(_events, e => e is NetworkConnected);
        Assert.Contains(_events, e => e is MessagePosted { Type: MessageType.Error } m && m.Message.Contains("refused the login"));
    }

    [Fact]
    public async Task ServerKillDisconnectsWithTheReason()
    {
        await ConnectAb12();

        // Command answers "killed AB12". The text after the callsign is the reason, and it comes
        // back in the error message.
        Assert.Equal("killed AB12", _servers.Services.GetRequiredService<NetworkServer>().Command("kill AB12 Test is over"));
        await WaitUntil(() => _events.Any(e => e is NetworkDisconnected));

        Assert.False(_manager.IsConnected);
        Assert.Contains(new MessagePosted("Disconnected by the network server: Test is over", MessageType.Error, true), _events);
    }

    [Fact]
    public async Task BadDotCommandsAnswerWithAnError()
    {
        // The manager is never connected here, and the adapter is linked to a simulator, so only
        // the network check can fail for .atis.
        var processor = new DotCommandProcessor(_manager, new MetarRepository(_provider, new Downloader()), await Simulator());
        try
        {
            var frequency = await Assert.ThrowsAsync<ApplicationException>(() => processor.Process(".com1 150.000", null));
            // 150.000 lies outside the accepted range 118.000-136.975.
            Assert.Equal("Invalid frequency: 150.000 (118.000-136.975).", frequency.Message);
            var squawk = await Assert.ThrowsAsync<ApplicationException>(() => processor.Process(".x 7800", null));
            // 7800 is rejected because a code takes only the digits 0-7.
            Assert.Equal("Invalid transponder code: 7800 (four digits 0-7).", squawk.Message);
            var unknown = await Assert.ThrowsAsync<ApplicationException>(() => processor.Process(".fly home", null));
            Assert.Equal("Unknown command: .fly", unknown.Message);
            var missing = await Assert.ThrowsAsync<ApplicationException>(() => processor.Process(".metar", null));
            Assert.Equal("Missing argument: STATION", missing.Message);
            var offline = await Assert.ThrowsAsync<ApplicationException>(() => processor.Process(".atis EDDF_ATIS", null));
            Assert.Equal("Not connected to the network.", offline.Message);
        }
        finally
        {
            // The finally block disposes the processor even when an assertion throws.
            processor.Dispose();
        }
    }
}
