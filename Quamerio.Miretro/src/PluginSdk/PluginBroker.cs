using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Threading;
using Serilog;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.PluginSdk.Exceptions;
using Quamerio.Miretro.PluginSdk.Models;
using Quamerio.Miretro.PluginSdk.Events;
using Quamerio.Miretro.Voice;
using Quamerio.Miretro.Weather;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Networking.Aircraft;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Networking.XplaneAdapter.Types;
using Quamerio.Miretro.Ui.Formatting;
using Quamerio.Miretro.Ui.MessagesArea;

namespace Quamerio.Miretro.PluginSdk
{
    /// <summary>
    /// Plugin host implementation of <see cref="IBroker"/>: exposes host operations
    /// to plugins and bridges host events into plugin events.
    /// </summary>
    /// <remarks>
    /// SDK events are raised from the host's <see cref="EventBus"/> subscriptions,
    /// which fire on whatever background thread published the event. Every handler
    /// invocation is marshalled onto the Avalonia UI thread so plugin code can
    /// safely update UI from its subscribers. Handler failures are logged and
    /// swallowed per handler, so one faulting plugin cannot starve the others.
    /// </remarks>
    public class PluginBroker : IBroker, IDisposable
    {
        private readonly Networking.INetworkManager _networkManager;
        private readonly IVoiceManager _voiceManager;
        private readonly IMetarRepository _metarRepository;
        private readonly IMiretroConfig _miretroConfig;
        private readonly INetworkAircraftManager _networkAircraftManager;
        private readonly IXplaneAdapter _xplaneAdapter;

        private readonly IDisposable _networkConnectedSub;
        private readonly IDisposable _networkDisconnectedSub;
        private readonly IDisposable _privateMessageReceivedSub;
        private readonly IDisposable _radioMessageReceivedSub;
        private readonly IDisposable _broadcastMessageReceivedSub;
        private readonly IDisposable _serverMessageReceivedSub;
        private readonly IDisposable _radioMessageSentSub;
        private readonly IDisposable _privateMessageSentSub;
        private readonly IDisposable _metarReceivedSub;
        private readonly IDisposable _atisReceivedSub;
        private readonly IDisposable _atcPositionReceivedSub;
        private readonly IDisposable _deleteAtcReceivedSub;
        private readonly IDisposable _selcalAlertReceivedSub;
        private readonly IDisposable _planeAddedSub;
        private readonly IDisposable _slowPositionUpdateSub;
        private readonly IDisposable _planeDeletedSub;

        private readonly Dictionary<string, (int FrequencyHz, double Latitude, double Longitude)> _knownControllers = new();
        private readonly HashSet<string> _addedAircraft = new();

        /// <summary>
        /// Creates the broker and subscribes to the host events it bridges.
        /// </summary>
        public PluginBroker(
            Networking.INetworkManager networkManager,
            IVoiceManager voiceManager,
            IMetarRepository metarRepository,
            IMiretroConfig miretroConfig,
            INetworkAircraftManager networkAircraftManager,
            IXplaneAdapter xplaneAdapter)
        {
            _networkManager = networkManager;
            _voiceManager = voiceManager;
            _metarRepository = metarRepository;
            _miretroConfig = miretroConfig;
            _networkAircraftManager = networkAircraftManager;
            _xplaneAdapter = xplaneAdapter;

            // Subscriptions are taken in the constructor, so events start flowing to plugins as
            // soon as the broker exists; Dispose ends them.
            var bus = EventBus.Instance;
            _networkConnectedSub = bus.Subscribe<NetworkConnected>(OnNetworkConnected);
            _networkDisconnectedSub = bus.Subscribe<NetworkDisconnected>(OnNetworkDisconnected);
            _privateMessageReceivedSub = bus.Subscribe<PrivateMessageReceived>(OnPrivateMessageReceived);
            _radioMessageReceivedSub = bus.Subscribe<IncomingRadioMessageReceived>(OnRadioMessageReceived);
            _broadcastMessageReceivedSub = bus.Subscribe<BroadcastMessageReceived>(OnBroadcastMessageReceived);
            _serverMessageReceivedSub = bus.Subscribe<ServerMessageReceived>(OnServerMessageReceived);
            _radioMessageSentSub = bus.Subscribe<RadioMessageSent>(OnRadioMessageSent);
            _privateMessageSentSub = bus.Subscribe<PrivateMessageSent>(OnPrivateMessageSent);
            _metarReceivedSub = bus.Subscribe<MetarReceived>(OnMetarReceived);
            _atisReceivedSub = bus.Subscribe<ControllerAtisReceived>(OnAtisReceived);
            _atcPositionReceivedSub = bus.Subscribe<AtcPositionReceived>(OnAtcPositionReceived);
            _deleteAtcReceivedSub = bus.Subscribe<DeleteAtcReceived>(OnDeleteAtcReceived);
            _selcalAlertReceivedSub = bus.Subscribe<SelcalAlertReceived>(OnSelcalAlertReceived);
            _planeAddedSub = bus.Subscribe<PlaneAdded>(OnPlaneAdded);
            _slowPositionUpdateSub = bus.Subscribe<SlowPositionUpdateReceived>(OnSlowPositionUpdateReceived);
            _planeDeletedSub = bus.Subscribe<PlaneDeleted>(OnPlaneDeleted);
        }

        /// <summary>
        /// Event raised when a radio message is received.
        /// </summary>
        public event EventHandler<RadioMessageReceivedEventArgs> RadioMessageReceived;

        /// <summary>
        /// Event raised when a private message is received.
        /// </summary>
        public event EventHandler<PrivateMessageReceivedEventArgs> PrivateMessageReceived;

        /// <summary>
        /// Event raised when we receive a server message.
        /// </summary>
        public event EventHandler<ServerMessageReceivedEventArgs> ServerMessageReceived;

        /// <summary>
        /// Event raised when we receive a broadcast message.
        /// </summary>
        public event EventHandler<BroadcastMessageReceivedEventArgs> BroadcastMessageReceived;

        /// <summary>
        /// Event raised when we connect to the network.
        /// </summary>
        public event EventHandler<NetworkConnectedEventArgs> NetworkConnected;

        /// <summary>
        /// Event raised when we disconnect from the network.
        /// </summary>
        public event EventHandler NetworkDisconnected;

        /// <summary>
        /// Event raised when we receive a response from a METAR request.
        /// </summary>
        public event EventHandler<MetarReceivedEventArgs> MetarReceived;

        /// <summary>
        /// Event raised when we receive ATIS info from a controller.
        /// </summary>
        public event EventHandler<AtisReceivedEventArgs> AtisReceived;

        /// <summary>
        /// Event raised when a radio message is sent.
        /// </summary>
        public event EventHandler<RadioMessageSentEventArgs> RadioMessageSent;

        /// <summary>
        /// Event raised when a private message is sent.
        /// </summary>
        public event EventHandler<PrivateMessageSentEventArgs> PrivateMessageSent;

        /// <inheritdoc/>
        public event EventHandler SessionEnded;

        /// <summary>
        /// Event raised when we receive a controller add.
        /// </summary>
        public event EventHandler<ControllerAddedEventArgs> ControllerAdded;

        /// <summary>
        /// Event raised when we receive a controller delete.
        /// </summary>
        public event EventHandler<ControllerDeletedEventArgs> ControllerDeleted;

        /// <summary>
        /// Event raised when we receive a controller frequency change.
        /// </summary>
        public event EventHandler<ControllerFrequencyChangedEventArgs> ControllerFrequencyChanged;

        /// <summary>
        /// Event raised when we receive a controller location change.
        /// </summary>
        public event EventHandler<ControllerLocationChangedEventArgs> ControllerLocationChanged;

        /// <summary>
        /// Event raised when we receive a selcal alert.
        /// </summary>
        public event EventHandler<SelcalAlertReceivedEventArgs> SelcalAlertReceived;

        /// <summary>
        /// Event raised when an aircraft addition is received.
        /// </summary>
        public event EventHandler<AircraftAddedEventArgs> AircraftAdded;

        /// <summary>
        /// Event raised when an aircraft update is received.
        /// </summary>
        public event EventHandler<AircraftUpdatedEventArgs> AircraftUpdated;

        /// <summary>
        /// Event raised when an aircraft deletion is received.
        /// </summary>
        public event EventHandler<AircraftDeletedEventArgs> AircraftDeleted;

        /// <inheritdoc/>
        public Version ApiVersion { get; } = typeof(IBroker).Assembly.GetName().Version ?? new Version(0, 0);

        /// <inheritdoc/>
        public bool IsConnected => _networkManager.IsConnected;

        /// <inheritdoc/>
        public string? Callsign => _networkManager.IsConnected ? _networkManager.Callsign : null;

        /// <inheritdoc/>
        /// <remarks>
        /// Backed by a snapshot of mireTro's canonical controller set (maintained
        /// from ATC position/delete updates); every frequency is already in Hz.
        /// </remarks>
        public IReadOnlyList<ControllerInfo> GetControllers()
        {
            lock (_knownControllers)
            {
                // ToArray materializes the snapshot inside the lock, so callers get a list that
                // later position or delete updates do not change.
                return _knownControllers
                    .Select(kv => new ControllerInfo(
                        kv.Key,
                        FrequencyFormatter.FromNetwork(kv.Value.FrequencyHz),
                        kv.Value.Latitude,
                        kv.Value.Longitude))
                    .ToArray();
            }
        }

        /// <inheritdoc/>
        /// <exception cref="SimNotReadyException">The simulator isn't connected yet.</exception>
        /// <exception cref="AlreadyConnectedException">Already connected to the network.</exception>
        public void RequestConnect(string callsign, string typeCode, string selcalCode)
        {
            // The simulator check comes before the network check, so with neither ready a plugin
            // sees SimNotReadyException.
            if (!_xplaneAdapter.IsXplaneConnected)
                throw new SimNotReadyException();

            if (_networkManager.IsConnected)
                throw new AlreadyConnectedException();

            _networkManager.Connect(callsign, typeCode, selcalCode, false);
        }

        /// <inheritdoc/>
        /// <exception cref="SimNotReadyException">The simulator isn't connected yet.</exception>
        /// <exception cref="AlreadyConnectedException">Already connected to the network.</exception>
        public void RequestConnectAsObserver(string callsign)
        {
            if (!_xplaneAdapter.IsXplaneConnected)
                throw new SimNotReadyException();

            if (_networkManager.IsConnected)
                throw new AlreadyConnectedException();

            // Observer connections pass an empty type code and no SELCAL.
            _networkManager.Connect(callsign, string.Empty, null, true);
        }

        /// <inheritdoc/>
        /// <exception cref="SimNotReadyException">The simulator isn't connected yet.</exception>
        /// <exception cref="AlreadyConnectedException">Already connected to the network.</exception>
        public void RequestConnectAsTowerView()
        {
            if (!_xplaneAdapter.IsXplaneConnected)
                throw new SimNotReadyException();

            if (_networkManager.IsConnected)
                throw new AlreadyConnectedException();

            _networkManager.ConnectTowerView();
        }

        /// <inheritdoc/>
        public void RequestDisconnect()
        {
            _networkManager.Disconnect();
        }

        /// <inheritdoc/>
        /// <exception cref="NotConnectedException">Not connected to the network.</exception>
        public void RequestMetar(string station)
        {
            if (!_networkManager.IsConnected)
                throw new NotConnectedException();

            _metarRepository.RequestMetar(station);
        }

        /// <inheritdoc/>
        /// <exception cref="NotConnectedException">Not connected to the network.</exception>
        public void RequestAtis(string callsign)
        {
            if (!_networkManager.IsConnected)
                throw new NotConnectedException();

            _networkManager.RequestAtis(callsign);
        }

        /// <inheritdoc/>
        /// <exception cref="NotConnectedException">Not connected to the network.</exception>
        /// <exception cref="InvalidOperationException">Tower View mode is active.</exception>
        public void SendPrivateMessage(string to, string message)
        {
            if (!_networkManager.IsConnected)
                throw new NotConnectedException();

            // Tower View is a connected state, so the connection check alone does not stop
            // messages being sent from it.
            if (_networkManager.IsTowerViewMode)
                throw new InvalidOperationException("Cannot send private messages in Tower View mode.");

            // Sending is done by publishing on the bus; this broker is also subscribed to it, so
            // plugins get PrivateMessageSent for their own message.
            EventBus.Instance.Publish(new PrivateMessageSent(to, message));
        }

        /// <inheritdoc/>
        /// <exception cref="NotConnectedException">Not connected to the network.</exception>
        /// <exception cref="InvalidOperationException">Tower View mode is active.</exception>
        public void SendRadioMessage(string message)
        {
            if (!_networkManager.IsConnected)
                throw new NotConnectedException();

            if (_networkManager.IsTowerViewMode)
                throw new InvalidOperationException("Cannot send radio messages in Tower View mode.");

            // As with private messages, plugins are notified of this message through the broker's
            // own RadioMessageSent subscription.
            EventBus.Instance.Publish(new RadioMessageSent(message));
        }

        /// <inheritdoc/>
        public void PostDebugMessage(string message)
        {
            EventBus.Instance.Notify(message, MessageType.Info, false);
        }

        /// <inheritdoc/>
        /// <exception cref="SimNotReadyException">The simulator isn't connected yet.</exception>
        public void SetModeC(bool modeC)
        {
            if (!_xplaneAdapter.IsXplaneConnected)
                throw new SimNotReadyException();

            // Mode C off maps to Standby, not to any other transponder mode.
            _xplaneAdapter.SetTransponderMode(modeC ? TransponderMode.Alt : TransponderMode.Standby);
        }

        /// <inheritdoc/>
        /// <exception cref="SimNotReadyException">The simulator isn't connected yet.</exception>
        public void SquawkIdent()
        {
            if (!_xplaneAdapter.IsXplaneConnected)
                throw new SimNotReadyException();

            _xplaneAdapter.TriggerTransponderIdent();
        }

        /// <inheritdoc/>
        /// <exception cref="NotConnectedException">Not connected to the network.</exception>
        public void SetPtt(bool pressed)
        {
            if (!_networkManager.IsConnected)
                throw new NotConnectedException();

            _voiceManager.SetPtt(pressed);
        }

        /// <summary>
        /// Raises <see cref="SessionEnded"/> on the calling thread, guarding each handler.
        /// </summary>
        public void RaiseSessionEnded()
        {
            // Unlike the other events this runs synchronously on the caller's thread; with no
            // subscribers the loop does nothing.
            var handlers = SessionEnded?.GetInvocationList() ?? Array.Empty<Delegate>();
            foreach (var handler in handlers)
            {
                InvokeGuarded(() => ((EventHandler)handler)(this, EventArgs.Empty), handler, nameof(SessionEnded));
            }
        }

        /// <summary>
        /// Unsubscribes all EventBus subscriptions.
        /// </summary>
        public void Dispose()
        {
            // Disposing only stops new bus events; work already posted to the UI thread still
            // runs.
            _networkConnectedSub?.Dispose();
            _networkDisconnectedSub?.Dispose();
            _privateMessageReceivedSub?.Dispose();
            _radioMessageReceivedSub?.Dispose();
            _broadcastMessageReceivedSub?.Dispose();
            _serverMessageReceivedSub?.Dispose();
            _radioMessageSentSub?.Dispose();
            _privateMessageSentSub?.Dispose();
            _metarReceivedSub?.Dispose();
            _atisReceivedSub?.Dispose();
            _atcPositionReceivedSub?.Dispose();
            _deleteAtcReceivedSub?.Dispose();
            _selcalAlertReceivedSub?.Dispose();
            _planeAddedSub?.Dispose();
            _slowPositionUpdateSub?.Dispose();
            _planeDeletedSub?.Dispose();
        }

        /// <summary>
        /// Builds a new array so the event's frequencies are converted without writing into the
        /// source array; an empty input gives an empty result.
        /// </summary>
        private static int[] ToHzFrequencies(int[] frequencies)
        {
            var result = new int[frequencies.Length];
            for (var i = 0; i < frequencies.Length; i++)
                result[i] = FrequencyFormatter.FromNetwork(frequencies[i]);
            return result;
        }

        /// <summary>
        /// Runs a handler invocation, logging and swallowing any exception so a
        /// faulting plugin subscriber cannot starve the others or crash the host.
        /// </summary>
        private static void InvokeGuarded(Action invoke, Delegate handler, string eventName)
        {
            try
            {
                invoke();
            }
            catch (Exception ex)
            {
                // The declaring type can be null for some delegates, so the assembly and handler
                // names may log as empty.
                var type = handler.Method.DeclaringType;
                Log.Error(ex, "Plugin handler for {Event} threw an exception ({Assembly}, {Handler}); ignoring it",
                    eventName,
                    type?.Assembly.GetName().Name,
                    $"{type?.FullName}.{handler.Method.Name}");
            }
        }

        /// <summary>
        /// Marshals a typed plugin event onto the Avalonia UI thread, invoking each
        /// subscriber in its own guarded block so one faulting handler can't starve
        /// the rest. <paramref name="getHandler"/> is evaluated on the UI thread (it
        /// may read interface-declared event properties).
        /// </summary>
        private void Raise<TArgs>(Func<EventHandler<TArgs>?> getHandler, TArgs args, string eventName)
        {
            // Post queues the invocation and returns at once, so the bus publisher never waits on
            // plugin code; args are captured now, but the subscriber list is read only when the
            // queued work runs.
            Dispatcher.UIThread.Post(() =>
            {
                // Subscribers are read on the UI thread at dispatch time, so a plugin that
                // unsubscribes before the queued work runs is not called.
                var handlers = getHandler()?.GetInvocationList();
                if (handlers is null) return;

                // Each delegate is invoked separately instead of calling the multicast delegate,
                // so an exception in one subscriber does not skip those after it.
                foreach (var handler in handlers)
                {
                    InvokeGuarded(() => ((EventHandler<TArgs>)handler)(this, args), handler, eventName);
                }
            });
        }

        /// <summary>
        /// Same as the generic overload, for events typed as plain EventHandler.
        /// </summary>
        private void Raise(Func<EventHandler?> getHandler, EventArgs args, string eventName)
        {
            Dispatcher.UIThread.Post(() =>
            {
                var handlers = getHandler()?.GetInvocationList();
                if (handlers is null) return;

                foreach (var handler in handlers)
                {
                    InvokeGuarded(() => ((EventHandler)handler)(this, args), handler, eventName);
                }
            });
        }

        private void OnNetworkConnected(NetworkConnected e)
        {
            // The user ID is trimmed from config; the empty string fills the argument the network
            // event does not supply.
            var args = new NetworkConnectedEventArgs(_miretroConfig.UserId.Trim(), e.Callsign, string.Empty, e.Selcal, e.IsObserver);
            Raise(() => NetworkConnected, args, nameof(NetworkConnected));
        }

        private void OnNetworkDisconnected(NetworkDisconnected _)
        {
            // Controller and aircraft state is session-scoped: clearing it here means the first
            // position report after a reconnect raises ControllerAdded again instead of a change
            // event, and updates for traffic not yet re-added are dropped.
            lock (_knownControllers)
            {
                _knownControllers.Clear();
            }

            _addedAircraft.Clear();
            Raise(() => NetworkDisconnected, EventArgs.Empty, nameof(NetworkDisconnected));
        }

        private void OnPrivateMessageReceived(PrivateMessageReceived e)
        {
            var args = new PrivateMessageReceivedEventArgs(e.From, e.Message);
            Raise(() => PrivateMessageReceived, args, nameof(PrivateMessageReceived));
        }

        private void OnRadioMessageReceived(IncomingRadioMessageReceived e)
        {
            var args = new RadioMessageReceivedEventArgs(ToHzFrequencies(e.Frequencies), e.From, e.Message);
            Raise(() => RadioMessageReceived, args, nameof(RadioMessageReceived));
        }

        private void OnServerMessageReceived(ServerMessageReceived e)
        {
            var args = new ServerMessageReceivedEventArgs(e.Message);
            Raise(() => ServerMessageReceived, args, nameof(ServerMessageReceived));
        }

        private void OnBroadcastMessageReceived(BroadcastMessageReceived e)
        {
            var args = new BroadcastMessageReceivedEventArgs(e.From, e.Message);
            Raise(() => BroadcastMessageReceived, args, nameof(BroadcastMessageReceived));
        }

        private void OnRadioMessageSent(RadioMessageSent e)
        {
            var args = new RadioMessageSentEventArgs(e.Message);
            Raise(() => RadioMessageSent, args, nameof(RadioMessageSent));
        }

        private void OnPrivateMessageSent(PrivateMessageSent e)
        {
            // A sent private message without text is not forwarded to plugins.
            if (e.Message is null) return;
            var args = new PrivateMessageSentEventArgs(e.To, e.Message);
            Raise(() => PrivateMessageSent, args, nameof(PrivateMessageSent));
        }

        private void OnMetarReceived(MetarReceived e)
        {
            var args = new MetarReceivedEventArgs(e.Metar);
            Raise(() => MetarReceived, args, nameof(MetarReceived));
        }

        private void OnAtisReceived(ControllerAtisReceived e)
        {
            var args = new AtisReceivedEventArgs(e.From, e.Lines);
            Raise(() => AtisReceived, args, nameof(AtisReceived));
        }

        private void OnAtcPositionReceived(AtcPositionReceived e)
        {
            ControllerFrequencyChangedEventArgs? frequencyChanged = null;
            ControllerLocationChangedEventArgs? locationChanged = null;
            ControllerAddedEventArgs? added = null;

            // The dictionary is guarded because bus handlers can run on background threads while
            // GetControllers reads a snapshot from another thread.
            lock (_knownControllers)
            {
                // Only a known callsign yields change events; an unknown one is treated as an
                // addition, whatever its frequency or position.
                if (_knownControllers.TryGetValue(e.From, out var previous))
                {
                    if (previous.FrequencyHz != e.Frequency)
                    {
                        frequencyChanged = new ControllerFrequencyChangedEventArgs(e.From, FrequencyFormatter.FromNetwork(e.Frequency));
                    }

                    // Coordinates are compared with a 1e-9 degree tolerance so repeated reports of
                    // the same position do not raise ControllerLocationChanged through
                    // floating-point noise; a change and a move in one report raise both events.
                    if (Math.Abs(previous.Latitude - e.Lat) > 1e-9 || Math.Abs(previous.Longitude - e.Lon) > 1e-9)
                    {
                        locationChanged = new ControllerLocationChangedEventArgs(e.From, e.Lat, e.Lon);
                    }
                }
                else
                {
                    added = new ControllerAddedEventArgs(e.From, FrequencyFormatter.FromNetwork(e.Frequency), e.Lat, e.Lon);
                }

                // The raw network frequency is stored, not the Hz value, so the comparison above
                // stays in network units; conversion to Hz happens only when args are built or a
                // snapshot is taken.
                _knownControllers[e.From] = (e.Frequency, e.Lat, e.Lon);
            }

            // Events are raised after the lock is released, so plugin handlers never run while the
            // controller map is locked. The order is added, then frequency, then location; a new
            // controller raises only ControllerAdded.
            if (added is not null) Raise(() => ControllerAdded, added, nameof(ControllerAdded));
            if (frequencyChanged is not null) Raise(() => ControllerFrequencyChanged, frequencyChanged, nameof(ControllerFrequencyChanged));
            if (locationChanged is not null) Raise(() => ControllerLocationChanged, locationChanged, nameof(ControllerLocationChanged));
        }

        private void OnDeleteAtcReceived(DeleteAtcReceived e)
        {
            lock (_knownControllers)
            {
                // Removing an unknown callsign is harmless; ControllerDeleted is raised even if
                // the controller was never reported as added.
                _knownControllers.Remove(e.From);
            }

            var args = new ControllerDeletedEventArgs(e.From);
            Raise(() => ControllerDeleted, args, nameof(ControllerDeleted));
        }

        private void OnSelcalAlertReceived(SelcalAlertReceived e)
        {
            // The frequencies are copied into an array first because the converter takes an int
            // array.
            var args = new SelcalAlertReceivedEventArgs(ToHzFrequencies(e.Frequencies.ToArray()), e.From);
            Raise(() => SelcalAlertReceived, args, nameof(SelcalAlertReceived));
        }

        /// <summary>
        /// Handles <see cref="PlaneAdded"/> by raising <see cref="AircraftAdded"/> with the
        /// aircraft's current pose at that moment (position, ground speed, callsign).
        /// </summary>
        private void OnPlaneAdded(PlaneAdded e)
        {
            // The callsign is recorded before raising, so slow position updates that arrive right
            // after this are forwarded.
            _addedAircraft.Add(e.Callsign);

            var aircraft = _networkAircraftManager.GetAircraft(e.Callsign);
            // When the aircraft is not known to the aircraft manager, a default visual state is
            // used, so the event still fires with default coordinates, an empty type code and zero
            // ground speed.
            var visual = aircraft?.RemoteVisualState ?? new AircraftVisualState();

            // Altitude is passed twice, in both altitude positions of the args.
            var args = new AircraftAddedEventArgs(
                e.Callsign,
                aircraft?.TypeCode ?? string.Empty,
                visual.Latitude,
                visual.Longitude,
                visual.Altitude,
                visual.Altitude,
                visual.Pitch,
                visual.Bank,
                visual.Heading,
                aircraft?.GroundSpeed ?? 0);

            Raise(() => AircraftAdded, args, nameof(AircraftAdded));
        }

        /// <summary>
        /// Handles <see cref="SlowPositionUpdateReceived"/>: forwards it as
        /// <see cref="AircraftUpdated"/> only for aircraft already reported through
        /// <see cref="AircraftAdded"/>.
        /// </summary>
        private void OnSlowPositionUpdateReceived(SlowPositionUpdateReceived e)
        {
            // Updates for callsigns never seen in PlaneAdded are dropped, so plugins never get
            // AircraftUpdated for an aircraft before its AircraftAdded. The set is not locked,
            // unlike the controller map.
            if (!_addedAircraft.Contains(e.From))
                return;

            var aircraft = _networkAircraftManager.GetAircraft(e.From);

            // Pose comes from the update itself; ground speed prefers the aircraft manager's value
            // and falls back to the one carried by the update.
            var args = new AircraftUpdatedEventArgs(
                e.From,
                e.VisualState.Latitude,
                e.VisualState.Longitude,
                e.VisualState.Altitude,
                e.VisualState.Altitude,
                e.VisualState.Pitch,
                e.VisualState.Bank,
                e.VisualState.Heading,
                aircraft?.GroundSpeed ?? e.GroundSpeed);

            Raise(() => AircraftUpdated, args, nameof(AircraftUpdated));
        }

        private void OnPlaneDeleted(PlaneDeleted e)
        {
            // Removing the callsign stops later slow updates for it from being forwarded until it
            // is added again.
            _addedAircraft.Remove(e.Callsign);

            var args = new AircraftDeletedEventArgs(e.Callsign);
            Raise(() => AircraftDeleted, args, nameof(AircraftDeleted));
        }
    }
}
