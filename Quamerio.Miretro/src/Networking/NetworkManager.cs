/*
 * Runs one network session at a time. Login moves the status from Disconnected to Connecting under
 * a lock, fetches a token, opens the connection and sends the login packet. The server's Welcome
 * packet makes the session connected, and the connection's Closed callback is where everything
 * returns to Disconnected. Incoming packets are dispatched by type into bus events and message-tab
 * lines. Send drops any outgoing packet until Welcome has arrived. The flags _closeExpected and
 * _disconnectRequested decide whether a close is reported as lost and whether NetworkDisconnected
 * marks it unintentional.
 */
using Serilog;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Ui.MessagesArea;
using Quamerio.Network;

namespace Quamerio.Miretro.Networking;

/// <summary>
/// The network session: logs in with a token from the sign-in service, turns what the server sends
/// into events (and lines in the Messages tab), and sends what the views publish. Packets are
/// handled on the connection's reading thread. The user aircraft's side (radios, position,
/// configuration) is in NetworkManager.Aircraft.cs.
/// </summary>
public partial class NetworkManager : INetworkManager, IDisposable
{
    /// <summary>
    /// The alternative server that --dsg selects.
    /// </summary>
    public const string DownstairsGeekServer = "e.altservers.example:6809";

    // Asks a pilot for its whole aircraft configuration (AircraftConfigurationInfo.IsFullRequest).
    private const string FullConfigurationRequest = "{\"request\":\"full\"}";

    private readonly IAppConfigurationProvider _appConfigurationProvider;
    private readonly IMiretroConfig _miretroConfig;
    private readonly IAuthTokenManager _authTokenManager;
    private readonly IClientAuth _clientAuth;
    private readonly List<IDisposable> _subscriptions = new();
    /// <summary>
    /// Controllers seen this session, so each one gets a single real-name request. Its lock also
    /// guards the status check in Login and the reset in OnClosed.
    /// </summary>
    private readonly HashSet<string> _controllers = new();
    /// <summary>
    /// The live connection; OnClosed ignores close callbacks from any other connection.
    /// </summary>
    private NetworkConnection? _connection;
    private NetworkConnectionStatus _status = NetworkConnectionStatus.Disconnected;
    /// <summary>
    /// Set when a close is expected (user disconnect, kill or refused login), so OnClosed posts no
    /// lost-connection error.
    /// </summary>
    private bool _closeExpected;
    /// <summary>
    /// Set only by Disconnect. While it is unset, NetworkDisconnected reports Unintentional.
    /// </summary>
    private bool _disconnectRequested;
    private string? _selcal;
    /// <summary>
    /// Login mode: "P" pilot, "O" observer, "T" tower view. Only "P" sends position, configuration
    /// and radio text.
    /// </summary>
    private string _mode = "P";

    // Network frequencies the user listens and transmits on, from the radio stack.
    private int[] _listening = [];
    private int[] _transmitting = [];

    public NetworkManager(IAppConfigurationProvider appConfigurationProvider, IMiretroConfig miretroConfig,
        IAuthTokenManager authTokenManager, IClientAuth clientAuth)
    {
        _appConfigurationProvider = appConfigurationProvider;
        _miretroConfig = miretroConfig;
        _authTokenManager = authTokenManager;
        _clientAuth = clientAuth;

        var bus = EventBus.Instance;
        _subscriptions.Add(bus.Subscribe<RadioMessageSent>(OnRadioMessageSent));
        _subscriptions.Add(bus.Subscribe<PrivateMessageSent>(OnPrivateMessageSent));
        _subscriptions.Add(bus.Subscribe<RequestControllerAtis>(e => RequestAtis(e.Callsign)));
        // Real-name requests are dropped by Send while not connected.
        _subscriptions.Add(bus.Subscribe<RequestRealName>(e => Send(PacketType.NameReq, Callsign, e.Callsign)));
        SubscribeAircraft();
    }

    public string Callsign { get; private set; } = string.Empty;

    public bool IsConnected { get; private set; }

    public bool IsTowerViewMode { get; private set; }

    private bool IsPilot => _mode == "P";

    /// <summary>
    /// The callsign and type are trimmed and upper-cased (" abc123 " becomes "ABC123"), and an
    /// observer logs in with mode "O".
    /// </summary>
    public Task Connect(string callsign, string typeCode, string? selcal, bool observer) =>
        Login(callsign.Trim().ToUpperInvariant(), typeCode.Trim().ToUpperInvariant(), selcal, observer ? "O" : "P");

    /// <summary>
    /// Uses the user id plus "_TV" as callsign, so user id 1234567 gives 1234567_TV, with no type
    /// or SELCAL.
    /// </summary>
    public Task ConnectTowerView() => Login($"{_miretroConfig.UserId.Trim()}_TV", string.Empty, null, "T");

    private async Task Login(string callsign, string typeCode, string? selcal, string mode)
    {
        // The check and the move to Connecting happen together under the lock, so two overlapping
        // calls can't both start a login. Any state other than Disconnected returns at once.
        lock (_controllers)
        {
            if (_status != NetworkConnectionStatus.Disconnected)
                return;
            _status = NetworkConnectionStatus.Connecting;
        }
        EventBus.Instance.Publish(new NetworkConnectionStateChanged(NetworkConnectionStatus.Connecting));

        // These are set before any packet can arrive, because the login packet and Welcome read
        // them.
        Callsign = callsign;
        _selcal = string.IsNullOrWhiteSpace(selcal) ? null : selcal.Trim().ToUpperInvariant();
        _mode = mode;
        // Both flags are reset so a close in this session is judged afresh.
        _closeExpected = _disconnectRequested = false;
        try
        {
            var token = await _authTokenManager.GetAuthToken();
            var address = AppRuntimeOptions.UseDownstairsGeekServers ? DownstairsGeekServer : _appConfigurationProvider.NetworkServer;
            Log.Information("Connecting to the network server {Address} as {Callsign}", address, callsign);
            var connection = await NetworkConnection.ConnectAsync(address);
            // Stored before the handlers are attached and Start runs, so OnClosed's identity check
            // matches this connection.
            _connection = connection;
            connection.PacketReceived += OnPacketReceived;
            // The lambda captures this particular connection, so a late close of a replaced one is
            // recognised and ignored.
            connection.Closed += () => OnClosed(connection);
            connection.Start();
            // The login goes out directly because Send waits for IsConnected. An empty SELCAL
            // field stands for none.
            connection.Send(new Packet(PacketType.Login, callsign, _miretroConfig.UserId.Trim(), token, _clientAuth.MachineId,
                mode, typeCode, _selcal ?? string.Empty, _miretroConfig.Name));
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Connecting to the network failed");
            EventBus.Instance.Notify($"Connecting to the network failed: {ex.Message}", MessageType.Error, true);
            // Back to Disconnected so a new Connect is accepted.
            _status = NetworkConnectionStatus.Disconnected;
            EventBus.Instance.Publish(new NetworkConnectionStateChanged(NetworkConnectionStatus.Disconnected));
        }
    }

    public void Disconnect()
    {
        // Both flags are set first so the close that follows counts as expected and user-made.
        // With no connection, the two calls that follow do nothing.
        _closeExpected = _disconnectRequested = true;
        _connection?.Send(new Packet(PacketType.Quit));
        _connection?.Dispose();
    }

    public void RequestAtis(string callsign) => Send(PacketType.AtisReq, Callsign, callsign);

    private void OnClosed(NetworkConnection connection)
    {
        // A close from a previous connection must not tear down the current session.
        if (connection != _connection)
            return;

        _connection = null;
        // Read before the reset so NetworkDisconnected goes out only if Welcome had arrived. A
        // failed login publishes just the state change.
        var wasConnected = IsConnected;
        IsConnected = false;
        IsTowerViewMode = false;
        lock (_controllers)
        {
            _controllers.Clear();
            _status = NetworkConnectionStatus.Disconnected;
        }

        // Stays silent after Disconnect, a kill or a refused login; any other close is reported as
        // a lost connection.
        if (!_closeExpected)
            EventBus.Instance.Notify("The connection to the network server was lost.", MessageType.Error, true);
        EventBus.Instance.Publish(new NetworkConnectionStateChanged(NetworkConnectionStatus.Disconnected));
        if (wasConnected)
            EventBus.Instance.Publish(new NetworkDisconnected(!_disconnectRequested));
    }

    private void OnPacketReceived(Packet packet)
    {
        var bus = EventBus.Instance;
        switch (packet.Type)
        {
            // Welcome completes the login. The flags are set before the events so handlers see
            // IsConnected true, and OnLoggedIn then sends what Send dropped earlier.
            case PacketType.Welcome:
                IsConnected = true;
                IsTowerViewMode = _mode == "T";
                _status = NetworkConnectionStatus.Connected;
                bus.Publish(new NetworkConnectionStateChanged(NetworkConnectionStatus.Connected));
                bus.Publish(new NetworkConnected(Callsign, _selcal, _mode == "O", IsTowerViewMode));
                OnServerMessage(packet[0]);
                OnLoggedIn();
                break;
            // Before Welcome an error means the login was refused, so the close that follows is
            // not reported as lost.
            case PacketType.Error when !IsConnected:
                _closeExpected = true;
                bus.Notify($"The network server refused the login: {packet[0]}", MessageType.Error, true);
                break;
            case PacketType.Error:
                bus.Notify(packet[0], MessageType.Error, true);
                break;
            // Marks the close as expected and closes the connection here. OnClosed still reports
            // the disconnect as unintentional, because Disconnect was not called.
            case PacketType.Kill:
                _closeExpected = true;
                bus.Notify($"Disconnected by the network server: {packet[0]}", MessageType.Error, true);
                _connection?.Dispose();
                break;
            case PacketType.Server:
                OnServerMessage(packet[0]);
                break;
            case PacketType.Broadcast:
                bus.Publish(new BroadcastMessageReceived(packet[0], packet[1]));
                bus.Notify($"[BROADCAST] {packet[0]}: {packet[1]}", MessageType.Broadcast, true);
                break;
            case PacketType.Radio:
                // Field 1 holds the frequencies and field 2 the text. A message heard on any
                // transmit frequency is primary: heard on 22800 while transmitting on 22800 is
                // primary, and heard only on a listen-only frequency is secondary.
                var frequencies = packet.Frequencies(1);
                bus.Publish(new IncomingRadioMessageReceived(frequencies, packet[0], packet[2]));
                var primary = frequencies.Intersect(_transmitting).Any();
                bus.Notify($"{packet[0]}: {packet[2]}", primary ? MessageType.IncomingRadioPrimary : MessageType.IncomingRadioSecondary, true);
                break;
            case PacketType.Pm:
                // Field 2 is the text; field 1 is not used.
                bus.Publish(new PrivateMessageReceived(packet[0], packet[2]));
                break;
            case PacketType.Pos:
                OnPositionReceived(packet);
                break;
            case PacketType.Info:
                // Every info packet, repeated or not, also asks that pilot for its full
                // configuration. The answer arrives as a Config packet, handled below.
                bus.Publish(new AircraftInfoReceived(packet[0], packet[1], packet[2]));
                Send(PacketType.Config, Callsign, packet[0], FullConfigurationRequest);
                break;
            case PacketType.Config:
                // Published for the aircraft manager, then checked here for a full request to
                // answer.
                bus.Publish(new AircraftConfigurationInfoReceived(packet[0], packet[2]));
                OnConfigurationReceived(packet[0], packet[2]);
                break;
            case PacketType.Atc:
                // Only a controller's first sighting this session requests its real name; DelAtc
                // forgets it, so a return asks again.
                bus.Publish(new AtcPositionReceived(packet[0], int.Parse(packet[1]), packet.Number(2), packet.Number(3)));
                bool added;
                lock (_controllers)
                    added = _controllers.Add(packet[0]);
                if (added)
                    Send(PacketType.NameReq, Callsign, packet[0]);
                break;
            case PacketType.DelAtc:
                lock (_controllers)
                    _controllers.Remove(packet[0]);
                bus.Publish(new DeleteAtcReceived(packet[0]));
                break;
            case PacketType.DelPilot:
                bus.Publish(new DeletePilotReceived(packet[0]));
                break;
            case PacketType.Atis:
                // Field 1 holds the ATIS lines separated by '|'.
                bus.Publish(new ControllerAtisReceived(packet[0], packet[1].Split('|').ToList()));
                break;
            case PacketType.Name:
                bus.Publish(new RealNameReceived(packet[0], packet[1]));
                break;
            case PacketType.Selcal:
                bus.Publish(new SelcalAlertReceived(packet[0], packet.Frequencies(1).ToList()));
                break;
        }
    }

    private static void OnServerMessage(string message)
    {
        EventBus.Instance.Publish(new ServerMessageReceived(message));
        EventBus.Instance.Notify($"[SERVER] {message}", MessageType.Server, true);
    }

    private void OnRadioMessageSent(RadioMessageSent e)
    {
        // Checks run in order: connection, pilot mode, a transmit radio. The first failure is
        // shown as an error and nothing is sent.
        var error = !IsConnected ? "Not connected to the network."
            : !IsPilot ? "Radio messages can't be sent as an observer or in Tower View mode."
            : _transmitting.Length == 0 ? "No radio is selected to transmit."
            : null;
        if (error is not null)
        {
            EventBus.Instance.Notify(error, MessageType.Error);
            return;
        }

        Send(PacketType.Radio, Callsign, Packet.Format(_transmitting), e.Message);
        EventBus.Instance.Notify($"{Callsign}: {e.Message}", MessageType.OutgoingRadio, true);
    }

    private void OnPrivateMessageSent(PrivateMessageSent e)
    {
        // A message without text only opens the chat.
        if (e.Message is null)
            return;
        // The recipient is upper-cased, so "abc" is sent as "ABC".
        if (!IsConnected)
            EventBus.Instance.Notify("Not connected to the network.", MessageType.Error);
        else
            Send(PacketType.Pm, Callsign, e.To.ToUpperInvariant(), e.Message);
    }

    private void Send(PacketType type, params string[] fields)
    {
        // Every outgoing packet except login and quit passes here and is dropped, not queued,
        // until Welcome.
        if (IsConnected)
            _connection?.Send(new Packet(type, fields));
    }

    // Implemented in NetworkManager.Aircraft.cs.
    partial void SubscribeAircraft();

    partial void OnLoggedIn();

    partial void OnPositionReceived(Packet packet);

    partial void OnConfigurationReceived(string from, string json);

    /// <summary>
    /// Subscriptions end first so no further bus event sends anything, then the session closes as a
    /// user disconnect.
    /// </summary>
    public void Dispose()
    {
        foreach (var subscription in _subscriptions)
            subscription.Dispose();
        Disconnect();
    }
}
