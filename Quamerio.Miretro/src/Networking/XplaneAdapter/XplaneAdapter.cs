/*
 * Connects the app's event bus to the simulator plugin. Bus events become DTOs sent through Send.
 * Datagrams that arrive are read by the single loop in RunAsync, and Handle turns them into
 * properties and bus events. The nearby-controller dictionary is changed by bus handlers under a
 * lock and is re-sent as grouped lists whenever it changes. The constructor starts the loop, and
 * Dispose stops it, drops the subscriptions and closes the socket.
 */
using System.Net;
using System.Net.Sockets;
using Serilog;
using Quamerio.Miretro.Bootstrapping;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking.Aircraft;
using Quamerio.Miretro.Networking.XplaneAdapter.Dto;
using Quamerio.Miretro.Networking.XplaneAdapter.Types;
using Quamerio.Miretro.Ui.Formatting;

namespace Quamerio.Miretro.Networking.XplaneAdapter;

/// <summary>
/// Talks to the simulator's plugin over UDP on this machine: one <see cref="DtoEnvelope"/> per
/// datagram, sent to 127.0.0.1 on the configured port; the plugin answers to the sender.
/// The link counts as up while anything arrives; a TransportHeartbeat goes out every second, and
/// a plugin silent for <see cref="SilenceTimeout"/> is reported as disconnected.
/// </summary>
public class XplaneAdapter : IXplaneAdapter, IDisposable
{
    /// <summary>
    /// The heartbeat pace also paces the silence check in RunAsync, so a silent plugin is noticed
    /// between three and about four seconds after its last datagram.
    /// </summary>
    private static readonly TimeSpan HeartbeatInterval = TimeSpan.FromSeconds(1);
    private static readonly TimeSpan SilenceTimeout = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Port 0 lets the system pick a free local port. The plugin replies to that sender address,
    /// and this one socket both sends and receives.
    /// </summary>
    private readonly UdpClient _udp = new(new IPEndPoint(IPAddress.Loopback, 0));
    private readonly IPEndPoint _plugin;
    private readonly CancellationTokenSource _cancellation = new();
    private readonly List<IDisposable> _subscriptions = [];
    /// <summary>
    /// Keyed by callsign. Locked on itself because the bus handlers that change it are not confined
    /// to the receive loop.
    /// </summary>
    private readonly Dictionary<string, NearbyAtcDto.AtcStation> _nearbyAtc = new();
    /// <summary>
    /// Holds its default until the first datagram arrives. It is only compared while connected, and
    /// being connected needs a datagram.
    /// </summary>
    private DateTime _lastReceived;

    public XplaneAdapter(IMiretroConfig config)
    {
        // The same endpoint is reported as the plugin's reload port in Handle.
        _plugin = new IPEndPoint(IPAddress.Loopback, config.XplanePort);

        var bus = EventBus.Instance;
        // A missing SELCAL is sent as an empty string.
        _subscriptions.Add(bus.Subscribe<NetworkConnected>(e => Send(new ConnectedDto { Callsign = e.Callsign, Selcal = e.Selcal ?? string.Empty, IsObserver = e.IsObserver })));
        _subscriptions.Add(bus.Subscribe<NetworkDisconnected>(_ =>
        {
            // The disconnect message goes out before the cleared controller list, which
            // ClearNearbyAtc sends.
            Send(new DisconnectedDto());
            ClearNearbyAtc();
        }));
        _subscriptions.Add(bus.Subscribe<MessagePosted>(e =>
        {
            // Only messages flagged for the simulator are forwarded.
            if (e.PublishToXplane)
                Send(new MessagePostedDto { Message = e.Message, Type = (int)e.Type });
        }));
        _subscriptions.Add(bus.Subscribe<PrivateMessageReceived>(e => Send(new PrivateMessageReceivedDto { From = e.From, Message = e.Message })));
        _subscriptions.Add(bus.Subscribe<PrivateMessageSent>(e => Send(new PrivateMessageSentDto { To = e.To, Message = e.Message ?? string.Empty })));
        _subscriptions.Add(bus.Subscribe<StartChatSession>(e => Send(new StartChatSessionDto { To = e.To })));
        _subscriptions.Add(bus.Subscribe<CloseChatSession>(e =>
        {
            if (e.PublishToXplane)
                Send(new CloseChatSessionDto { To = e.To });
        }));
        _subscriptions.Add(bus.Subscribe<ClearMessagesTab>(e => Send(new ClearMessagesTabDto { TabName = e.TabName })));
        _subscriptions.Add(bus.Subscribe<SelcalAlertReceived>(_ => Send(new SelcalReceivedDto { Active = true })));
        _subscriptions.Add(bus.Subscribe<TuneRadioFrequency>(e => Send(new SetComFrequencyDto { Radio = (int)e.Radio, Frequency = e.Frequency })));
        _subscriptions.Add(bus.Subscribe<RealNameReceived>(OnRealNameReceived));
        _subscriptions.Add(bus.Subscribe<AtcPositionReceived>(OnAtcPositionReceived));
        // Removing a callsign that is not held leaves the dictionary unchanged, so nothing is sent
        // unless it was already empty.
        _subscriptions.Add(bus.Subscribe<DeleteAtcReceived>(e => UpdateNearbyAtc(stations => stations.Remove(e.From))));
        _subscriptions.Add(bus.Subscribe<MessageColorsChanged>(_ => SendMessageColors(config)));

        // Started without awaiting it. Its first pass sends a heartbeat at once because the next
        // heartbeat starts at the current time.
        _ = RunAsync(_cancellation.Token);
    }

    public bool IsXplaneConnected { get; private set; }
    public bool ReplayModeEnabled { get; private set; }
    public string? AircraftIcaoCode { get; private set; }
    public RadioStackState? CurrentRadioStack { get; private set; }
    public PluginReloadCapability? PluginReload { get; private set; }

    public void SetTransponderMode(TransponderMode mode) => Send(new SetTransponderModeDto { Mode = (int)mode });
    public void SetTransponderCode(int code) => Send(new SetTransponderCodeDto { Code = code });
    public void TriggerTransponderIdent() => Send(new TransponderIdentDto());

    /// <summary>
    /// The radio number becomes the station name, so radio 2 is sent as "COM2". The next three
    /// methods do the same.
    /// </summary>
    public void UpdateComHeadsetState(int radio, bool enabled) => Send(new ComHeadsetStateDto { Enabled = enabled, Station = $"COM{radio}" });
    public void UpdateRadioRxState(int radio, bool active) => Send(new RadioRxStateDto { Active = active, Station = $"COM{radio}" });
    public void UpdateSplitAudioChannelsState(bool enabled) => Send(new SplitAudioChannelsStateDto { Enabled = enabled });
    public void UpdateStationCallsign(int radio, string callsign) => Send(new StationCallsignDto { Callsign = callsign, Station = $"COM{radio}" });
    public void UpdateVuLevel(float level) => Send(new VuLevelDto { Level = level });

    public void AddPlane(AddPlaneDto plane) => Send(plane);
    public void UpdatePlanePosition(FastPositionUpdateDto position) => Send(position);
    public void UpdatePlaneConfig(AircraftConfigDto config) => Send(config);
    public void DeletePlane(DeletePlaneDto plane) => Send(plane);
    public void RemoveAllPlanes() => Send(new DeleteAllPlanesDto());
    public void ClearNearbyAtc() => UpdateNearbyAtc(stations => stations.Clear());

    /// <summary>
    /// The plugin shows messages in the colours set in the settings, each as 0xRRGGBB.
    /// </summary>
    private void SendMessageColors(IMiretroConfig config)
    {
        // The first character of the normalized string is dropped and the rest is read as base 16.
        // For example, "#FF8000" gives 0xFF8000, which is 16744448.
        static int Rgb(string? hex, MessageColorRole role) => Convert.ToInt32(MessageColorDefaults.NormalizeHex(hex, role)[1..], 16);
        Send(new MessageColorsDto
        {
            Server = Rgb(config.ServerMessageColor, MessageColorRole.Server),
            IncomingPrivate = Rgb(config.IncomingPrivateMessageColor, MessageColorRole.IncomingPrivate),
            OutgoingPrivate = Rgb(config.OutgoingPrivateMessageColor, MessageColorRole.OutgoingPrivate),
            IncomingRadioPrimary = Rgb(config.IncomingRadioPrimaryMessageColor, MessageColorRole.IncomingRadioPrimary),
            IncomingRadioSecondary = Rgb(config.IncomingRadioSecondaryMessageColor, MessageColorRole.IncomingRadioSecondary),
            OutgoingRadio = Rgb(config.OutgoingRadioMessageColor, MessageColorRole.OutgoingRadio),
            Broadcast = Rgb(config.BroadcastMessageColor, MessageColorRole.Broadcast),
            Wallop = Rgb(config.WallopMessageColor, MessageColorRole.Wallop),
            Info = Rgb(config.InfoMessageColor, MessageColorRole.Info),
            Notes = Rgb(config.NotesMessageColor, MessageColorRole.Notes),
            Warning = Rgb(config.WarningMessageColor, MessageColorRole.Warning),
            Error = Rgb(config.ErrorMessageColor, MessageColorRole.Error)
        });
    }

    /// <summary>
    /// Called from bus handlers and from the loop. Socket and disposal failures are logged at debug
    /// level and the message is dropped. Other exceptions reach the caller.
    /// </summary>
    private void Send(object message)
    {
        try
        {
            var datagram = DtoEnvelopeSerializer.Serialize(message);
            _udp.Send(datagram, datagram.Length, _plugin);
        }
        catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
        {
            Log.Debug("Could not send {Message} to X-Plane: {Error}", message.GetType().Name, ex.Message);
        }
    }

    /// <summary>
    /// Receives, sends the heartbeat and watches for silence on one task, so the link's state
    /// changes in one order.
    /// </summary>
    private async Task RunAsync(CancellationToken cancellationToken)
    {
        var nextHeartbeat = DateTime.UtcNow;
        while (!cancellationToken.IsCancellationRequested)
        {
            if (DateTime.UtcNow >= nextHeartbeat)
            {
                Send(new TransportHeartbeatDto());
                // With the last datagram at t=10.0 and heartbeats at 11, 12 and 13, the gap at 13
                // is 3.0, which is not over the limit, so the link drops at the next heartbeat.
                if (IsXplaneConnected && DateTime.UtcNow - _lastReceived > SilenceTimeout)
                    SetConnected(false);
                // Measured from now, not from the previous deadline, so a late pass does not send
                // a burst of heartbeats.
                nextHeartbeat = DateTime.UtcNow + HeartbeatInterval;
            }

            using var wait = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            // The receive waits only until the next heartbeat is due. The clamp turns a deadline
            // already passed into zero, so CancelAfter never gets a negative span and the receive
            // is cancelled at once.
            wait.CancelAfter(TimeSpan.FromTicks(Math.Max(0, (nextHeartbeat - DateTime.UtcNow).Ticks)));
            try
            {
                var result = await _udp.ReceiveAsync(wait.Token);
                // The time is stamped and the link marked up before parsing, so even an unreadable
                // datagram counts as a sign of life.
                _lastReceived = DateTime.UtcNow;
                if (!IsXplaneConnected)
                    SetConnected(true);
                // Runs after SetConnected, so subscribers hear about the connection before its
                // first data.
                Handle(DtoEnvelopeSerializer.Deserialize(result.Buffer));
            }
            catch (OperationCanceledException)
            {
            }
            catch (ObjectDisposedException)
            {
                // Dispose closed the socket, so the loop ends.
                return;
            }
            catch (SocketException)
            {
                // Windows reports here that nothing listens on the plugin's port.
            }
            catch (Exception ex)
            {
                // A datagram that cannot be read, or a handler's failure, must not end the link.
                Log.Warning("Simulator link: {Error}", ex.Message);
            }
        }
    }

    private void SetConnected(bool connected)
    {
        IsXplaneConnected = connected;
        if (!connected)
        {
            // Cleared so that the first SimData after a reconnect always publishes a radio stack.
            // Replay mode and the ICAO code keep their last values.
            CurrentRadioStack = null;
            PluginReload = null;
        }

        Log.Information(connected ? "Connected to X-Plane" : "Lost the connection to X-Plane");
        EventBus.Instance.Publish(new SimConnectionStateChanged(connected));
    }

    private void Handle(object? message)
    {
        // A null or unlisted message type falls through and is ignored.
        switch (message)
        {
            case TransportHeartbeatDto:
                // The plugin's own heartbeat is acknowledged. The loop's heartbeat goes out
                // independently.
                Send(new TransportHeartbeatAckDto());
                break;
            case SimDataDto simData:
                HandleSimData(simData);
                break;
            case PluginVersionDto version:
                Log.Information("X-Plane plugin {Version}, SDK {SdkVersion}, at {Path}", version.Version, version.XplaneSdkVersion, version.PluginPath);
                // The plugin's reload endpoint is on the link's port number.
                PluginReload = new PluginReloadCapability(version.ReloadSupported, _plugin.Port, version.XplaneSdkVersion, version.ReloadUnavailableReason);
                break;
            case PlaneAddedDto added:
                EventBus.Instance.Publish(new PlaneAdded(added.Callsign));
                break;
            case PlaneDeletedDto deleted:
                EventBus.Instance.Publish(new PlaneDeleted(deleted.Callsign));
                break;
            case RequestControllerAtisDto request:
                EventBus.Instance.Publish(new RequestControllerAtis(request.Station));
                break;
            case CommandSentDto command:
                EventBus.Instance.Publish(new CommandSent(command.Command, command.Parameters));
                break;
            // A valid model set needs no action. Only an invalid one prompts a download.
            case ValidateCslDto { IsValid: false }:
                EventBus.Instance.Publish(new AskToDownloadModelSet());
                break;
        }
    }

    private void HandleSimData(SimDataDto simData)
    {
        // Overwritten on every SimData without any event.
        AircraftIcaoCode = simData.AircraftIcaoCode;
        EventBus.Instance.Publish(new SimDataChanged(simData));

        // The link carries volumes as 0 to 1; the radio stack holds percent.
        var radioStack = new RadioStackState(
            simData.Com1Frequency,
            simData.Com2Frequency,
            simData.Com1RxEnabled,
            simData.Com2RxEnabled,
            simData.SelectedTxRadio == (int)RadioStack.Com1,
            simData.SelectedTxRadio == (int)RadioStack.Com2,
            Math.Round(simData.Com1AudioVolume * 100),
            Math.Round(simData.Com2AudioVolume * 100),
            simData.PttPressed,
            simData.AvionicsPowerOn,
            false);
        // Record equality compares all eleven fields, OverrideRadioPower always false here. A
        // change in any field publishes, while volumes 0.801 and 0.804 both round to 80 and
        // compare equal.
        if (radioStack != CurrentRadioStack)
        {
            CurrentRadioStack = radioStack;
            EventBus.Instance.Publish(new RadioStackStateChanged(radioStack));
        }

        // Replay mode is published only when it flips.
        if (simData.ReplayModeEnabled != ReplayModeEnabled)
        {
            ReplayModeEnabled = simData.ReplayModeEnabled;
            EventBus.Instance.Publish(new ReplayModeEnabledChanged(ReplayModeEnabled));
        }

        // The aircraft's position and motion are published on every SimData, changed or not.
        EventBus.Instance.Publish(new UserAircraftDataChanged(new UserAircraftData(
            simData.Latitude, simData.Longitude, simData.Elevation, simData.Agl, simData.PressureAltitude,
            simData.Theta, simData.Phi, simData.Psi,
            simData.LocalVx, simData.LocalVy, simData.LocalVz, simData.QRad, simData.RRad, simData.PRad,
            simData.NoseWheelAngle, simData.GroundSpeed)));
    }

    private void OnAtcPositionReceived(AtcPositionReceived e)
    {
        UpdateNearbyAtc(stations =>
        {
            // A real name already stored is kept, while the frequencies are replaced. A network
            // 22800 becomes "122.800" and 122800000 Hz.
            stations.TryGetValue(e.From, out var station);
            stations[e.From] = station with
            {
                Callsign = e.From,
                Name = station.Name ?? string.Empty,
                Frequency = FrequencyFormatter.FormatFromNetwork(e.Frequency),
                XplaneFrequency = FrequencyFormatter.FromNetwork(e.Frequency)
            };
        });
    }

    private void OnRealNameReceived(RealNameReceived e)
    {
        // Always forwarded to the plugin. The stored station is renamed only if it is already
        // known.
        Send(new RealNameReceivedDto { From = e.From, Name = e.Name });
        UpdateNearbyAtc(stations =>
        {
            if (stations.TryGetValue(e.From, out var station))
                stations[e.From] = station with { Name = e.Name };
        });
    }

    /// <summary>
    /// Applies the change to the known controllers and, when it changed them (an empty list is
    /// always sent), sends them grouped by the kind of station the callsign's suffix names.
    /// </summary>
    private void UpdateNearbyAtc(Action<Dictionary<string, NearbyAtcDto.AtcStation>> change)
    {
        NearbyAtcDto nearbyAtc;
        lock (_nearbyAtc)
        {
            // A snapshot of the pairs taken before the change, to compare against afterwards.
            var before = _nearbyAtc.ToList();
            change(_nearbyAtc);
            // Unchanged contents skip the send, but only when there was something before. Clearing
            // an empty dictionary still sends empty lists.
            if (before.Count > 0 && before.SequenceEqual(_nearbyAtc))
                return;

            // A station whose suffix maps to none of the eight groups appears in no list.
            List<NearbyAtcDto.AtcStation> Of(GroupType type) => _nearbyAtc.Values
                .Where(s => GroupTypes.Of(s.Callsign) == type)
                .ToList();
            nearbyAtc = new NearbyAtcDto
            {
                Center = Of(GroupType.Center),
                ApproachDeparture = Of(GroupType.ApproachDeparture),
                Tower = Of(GroupType.Tower),
                Ground = Of(GroupType.Ground),
                ClearanceDelivery = Of(GroupType.ClearanceDelivery),
                Atis = Of(GroupType.Atis),
                Ramp = Of(GroupType.Ramp),
                Observers = Of(GroupType.Observers)
            };
        }

        // Sent after the lock is released.
        Send(nearbyAtc);
    }

    public void Dispose()
    {
        // The loop is cancelled first and the bus handlers are dropped so nothing more is sent.
        // Disposing the socket then ends any pending receive.
        _cancellation.Cancel();
        _subscriptions.ForEach(s => s.Dispose());
        _udp.Dispose();
    }
}
