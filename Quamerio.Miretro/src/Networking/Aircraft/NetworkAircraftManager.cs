/*
 * Mirrors the network's pilots as simulator planes, keyed by callsign in one shared dictionary.
 * Bus events from the network update each record. Info and position may arrive in either order,
 * and whichever completes the pair triggers AddToSimulator. Configuration and moves apply only to
 * planes already flagged IsInSimulator. A network disconnect wipes both the records and the
 * simulator. A simulator reconnect clears every flag and re-adds the known planes from their last
 * state.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Networking.XplaneAdapter.Dto;

namespace Quamerio.Miretro.Networking.Aircraft;

/// <summary>
/// Keeps the network's pilots and mirrors them as planes in the simulator: a plane is added once its
/// type and first position are known, then moved, configured and deleted as the network reports.
/// When the simulator (re)connects every known plane is added again.
/// </summary>
public class NetworkAircraftManager : INetworkAircraftManager, IDisposable
{
    private readonly IXplaneAdapter _xplaneAdapter;
    /// <summary>
    /// An entry exists from a pilot's first info or position report until its delete packet or a
    /// network disconnect.
    /// </summary>
    private readonly ConcurrentDictionary<string, NetworkAircraft> _aircraft = new();
    /// <summary>
    /// Disposed in Dispose so the bus stops calling into this instance.
    /// </summary>
    private readonly List<IDisposable> _subscriptions = new();

    public NetworkAircraftManager(IXplaneAdapter xplaneAdapter)
    {
        _xplaneAdapter = xplaneAdapter;

        var bus = EventBus.Instance;
        _subscriptions.Add(bus.Subscribe<AircraftInfoReceived>(OnAircraftInfoReceived));
        _subscriptions.Add(bus.Subscribe<SlowPositionUpdateReceived>(OnPositionReceived));
        _subscriptions.Add(bus.Subscribe<AircraftConfigurationInfoReceived>(OnConfigurationReceived));
        _subscriptions.Add(bus.Subscribe<DeletePilotReceived>(OnPilotDeleted));
        _subscriptions.Add(bus.Subscribe<NetworkDisconnected>(_ => OnNetworkDisconnected()));
        _subscriptions.Add(bus.Subscribe<SimConnectionStateChanged>(OnSimConnectionStateChanged));
    }

    public NetworkAircraft? GetAircraft(string callsign) => _aircraft.GetValueOrDefault(callsign);

    private void OnAircraftInfoReceived(AircraftInfoReceived e)
    {
        // Creates the record when no position report has done so yet. AddToSimulator then adds the
        // plane only if a position is known too.
        var aircraft = _aircraft.GetOrAdd(e.From, callsign => new NetworkAircraft(callsign));
        aircraft.TypeCode = e.TypeCode;
        aircraft.Airline = e.Airline;
        AddToSimulator(aircraft);
    }

    private void OnPositionReceived(SlowPositionUpdateReceived e)
    {
        var aircraft = _aircraft.GetOrAdd(e.From, callsign => new NetworkAircraft(callsign));
        aircraft.RemoteVisualState = e.VisualState;
        aircraft.GroundSpeed = e.GroundSpeed;
        // The first position after the type is known adds the plane at that position instead of
        // moving it. A pilot whose type hasn't arrived stays out of the simulator and is not
        // moved.
        if (!aircraft.IsInSimulator)
        {
            AddToSimulator(aircraft);
            return;
        }

        // Altitude is in feet and ground speed in knots, as received from the network.
        _xplaneAdapter.UpdatePlanePosition(new FastPositionUpdateDto
        {
            Callsign = aircraft.Callsign,
            Latitude = e.VisualState.Latitude,
            Longitude = e.VisualState.Longitude,
            AltitudeTrue = e.VisualState.Altitude,
            Heading = e.VisualState.Heading,
            Bank = e.VisualState.Bank,
            Pitch = e.VisualState.Pitch,
            GroundSpeed = e.GroundSpeed
        });
    }

    private void OnConfigurationReceived(AircraftConfigurationInfoReceived e)
    {
        // Only the config part is used, so a request-only message yields null and is ignored.
        // Configuration for a pilot not yet in the simulator is dropped, not stored for later.
        var config = JsonSerializer.Deserialize(e.Configuration, SourceGenerationContext.NewDefault.AircraftConfigurationInfo)?.Config;
        if (config is null || GetAircraft(e.From) is not { IsInSimulator: true })
            return;

        // Null engine entries are dropped. With none listed, EnginesOn and reverse stay null
        // (unchanged) rather than false. One running engine is enough: engine 1 on and engine 2
        // off gives EnginesOn true.
        var engines = new[] { config.Engines?.Engine1, config.Engines?.Engine2, config.Engines?.Engine3, config.Engines?.Engine4 }.OfType<Configuration.EngineData>().ToArray();
        // Nullable arithmetic carries "unchanged" through: a null FlapsPercent gives a null Flaps,
        // and 50 gives 0.5.
        _xplaneAdapter.UpdatePlaneConfig(new AircraftConfigDto
        {
            Callsign = e.From,
            FullConfig = config.IsFullData,
            OnGround = config.OnGround,
            EnginesOn = engines.Length > 0 ? engines.Any(engine => engine.On == true) : null,
            EnginesReverseThrust = engines.Length > 0 ? engines.Any(engine => engine.IsReversing == true) : null,
            Flaps = config.FlapsPercent / 100f,
            SpoilersDeployed = config.SpoilersOut,
            GearDown = config.GearDown,
            BeaconLightOn = config.Lights?.BeaconOn,
            LandingLightsOn = config.Lights?.LandingOn,
            NavLightsOn = config.Lights?.NavOn,
            StrobeLightsOn = config.Lights?.StrobeOn,
            TaxiLightsOn = config.Lights?.TaxiOn
        });
    }

    private void OnPilotDeleted(DeletePilotReceived e)
    {
        // An unknown callsign makes TryRemove false, so a repeated delete does nothing. Only a
        // plane actually sent to the simulator is deleted there.
        if (_aircraft.TryRemove(e.From, out var aircraft) && aircraft.IsInSimulator)
            _xplaneAdapter.DeletePlane(new DeletePlaneDto { Callsign = e.From, Reason = "Left the network" });
    }

    private void OnNetworkDisconnected()
    {
        // Forgets every pilot and empties the simulator, so the next session starts from nothing.
        _aircraft.Clear();
        _xplaneAdapter.RemoveAllPlanes();
    }

    private void OnSimConnectionStateChanged(SimConnectionStateChanged e)
    {
        // Every record loses its flag because the simulator's planes must be added anew. On
        // connect each is re-added at its last known position; on disconnect they wait for the
        // next connect.
        foreach (var aircraft in _aircraft.Values)
        {
            aircraft.IsInSimulator = false;
            if (e.Connected)
                AddToSimulator(aircraft);
        }
    }

    /// <summary>
    /// A plane goes to the simulator once its type and position are both known.
    /// </summary>
    private void AddToSimulator(NetworkAircraft aircraft)
    {
        // The flag check keeps a plane from being added twice. An empty TypeCode means no info has
        // arrived yet.
        if (aircraft.IsInSimulator || aircraft.TypeCode.Length == 0 || aircraft.RemoteVisualState is not { } state)
            return;

        // The flag is set before AddPlane, so later positions go to UpdatePlanePosition.
        aircraft.IsInSimulator = true;
        _xplaneAdapter.AddPlane(new AddPlaneDto
        {
            Callsign = aircraft.Callsign,
            TypeCode = aircraft.TypeCode,
            Airline = aircraft.Airline,
            Latitude = state.Latitude,
            Longitude = state.Longitude,
            AltitudeTrue = state.Altitude,
            Heading = state.Heading,
            Bank = state.Bank,
            Pitch = state.Pitch
        });
    }

    /// <summary>
    /// Only stops the bus subscriptions; planes already in the simulator stay there.
    /// </summary>
    public void Dispose()
    {
        foreach (var subscription in _subscriptions)
            subscription.Dispose();
    }
}
