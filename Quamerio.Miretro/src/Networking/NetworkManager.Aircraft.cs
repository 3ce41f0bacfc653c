/*
 * Links the simulator and the network session for the user aircraft. Simulator bus events update
 * the listen and transmit frequency lists and send a position packet per report. They also rebuild
 * the configuration JSON, which goes out only when it differs from the last one sent. The last sim
 * data is kept so that OnLoggedIn can resend frequencies and force a fresh configuration after
 * login. Incoming position packets become SlowPositionUpdateReceived events, and a
 * full-configuration request is answered from the cached JSON.
 */
using System.Text.Json;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking.Aircraft;
using Quamerio.Miretro.Networking.Aircraft.Configuration;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Networking.XplaneAdapter.Dto;
using Quamerio.Miretro.Ui.Formatting;
using Quamerio.Network;

namespace Quamerio.Miretro.Networking;

/// <summary>
/// The user aircraft's side of the session, from the simulator link: the radios the user listens
/// and transmits on, the position sent with each sim report, and the aircraft configuration sent
/// when it changes or when another pilot asks for it; and the other pilots' positions.
/// Altitudes on the network are in feet, ground speeds in knots.
/// </summary>
public partial class NetworkManager
{
    /// <summary>
    /// 1000 m becomes 3281 ft after rounding.
    /// </summary>
    private const double FeetPerMetre = 3.28084;
    /// <summary>
    /// 100 m/s becomes 194 kt after rounding.
    /// </summary>
    private const double KnotsPerMetrePerSecond = 1.943844;

    /// <summary>
    /// The JSON last sent to all clients. It is reset to null at login so the next report is sent
    /// even if unchanged, and it is what answers full requests.
    /// </summary>
    private string? _lastConfiguration;
    /// <summary>
    /// Kept even while disconnected so OnLoggedIn can send a configuration right after login.
    /// </summary>
    private SimDataDto? _simData;

    partial void SubscribeAircraft()
    {
        var bus = EventBus.Instance;
        _subscriptions.Add(bus.Subscribe<RadioStackStateChanged>(e => OnRadioStackChanged(e.RadioStack)));
        _subscriptions.Add(bus.Subscribe<UserAircraftDataChanged>(e => SendPosition(e.Data)));
        _subscriptions.Add(bus.Subscribe<SimDataChanged>(e => OnSimDataChanged(e.Data)));
    }

    partial void OnLoggedIn()
    {
        // Frequencies chosen before login are sent now, because Send dropped them until Welcome
        // set IsConnected.
        Send(PacketType.Freq, Callsign, Packet.Format(_listening));
        // Clearing the cache forces a send even if the JSON matches the previous session's.
        _lastConfiguration = null;
        if (_simData is not null)
            OnSimDataChanged(_simData);
    }

    partial void OnPositionReceived(Packet packet)
    {
        // Fields 1 to 6 are position and attitude, field 7 is ground speed, and field 0 names the
        // sender.
        var visualState = new AircraftVisualState
        {
            Latitude = packet.Number(1),
            Longitude = packet.Number(2),
            Altitude = packet.Number(3),
            Pitch = packet.Number(4),
            Bank = packet.Number(5),
            Heading = packet.Number(6)
        };
        EventBus.Instance.Publish(new SlowPositionUpdateReceived(packet[0], visualState, packet.Number(7)));
    }

    partial void OnConfigurationReceived(string from, string json)
    {
        var info = JsonSerializer.Deserialize(json, SourceGenerationContext.NewDefault.AircraftConfigurationInfo);
        // Only a full request is answered, and only once a configuration has been built. A message
        // carrying a config is handled from the published event by NetworkAircraftManager instead.
        if (info is { IsFullRequest: true } && _lastConfiguration is not null)
            Send(PacketType.Config, Callsign, from, _lastConfiguration);
    }

    /// <summary>
    /// Network frequencies are the kHz offset from 100 MHz; a radio without power hears nothing.
    /// </summary>
    private void OnRadioStackChanged(RadioStackState radios)
    {
        // Either flag counts as powered. Without power, both lists become empty.
        var powered = radios.AvionicsPowerOn || radios.OverrideRadioPower;
        var com1 = FrequencyFormatter.ToNetwork(radios.Com1Frequency);
        var com2 = FrequencyFormatter.ToNetwork(radios.Com2Frequency);

        // Frequencies of the enabled radios, with duplicates removed: both radios receiving on the
        // same frequency gives one entry.
        _listening = powered ? new[] { (radios.Com1RxEnabled, com1), (radios.Com2RxEnabled, com2) }
            .Where(r => r.Item1).Select(r => r.Item2).Distinct().ToArray() : [];
        _transmitting = powered ? new[] { (radios.Com1TxEnabled, com1), (radios.Com2TxEnabled, com2) }
            .Where(r => r.Item1).Select(r => r.Item2).Distinct().ToArray() : [];
        // Sent on every radio change. Send drops it while disconnected, and OnLoggedIn sends the
        // current list later.
        Send(PacketType.Freq, Callsign, Packet.Format(_listening));
    }

    private void SendPosition(UserAircraftData data)
    {
        // Observer and tower view sessions send no position.
        if (!IsPilot)
            return;
        // Altitude and ground speed are rounded to whole feet and knots; latitude, longitude and
        // attitude go unconverted.
        Send(PacketType.Pos, Callsign, Packet.Format(data.Latitude), Packet.Format(data.Longitude),
            Packet.Format(Math.Round(data.AltitudeMslM * FeetPerMetre)), Packet.Format(data.Pitch), Packet.Format(data.Bank),
            Packet.Format(data.Heading), Packet.Format(Math.Round(data.GroundSpeed * KnotsPerMetrePerSecond)));
    }

    /// <summary>
    /// The whole configuration goes to every client each time it changes.
    /// </summary>
    private void OnSimDataChanged(SimDataDto data)
    {
        _simData = data;
        // The data is cached before this check so a later login can still send it.
        if (!IsConnected || !IsPilot)
            return;

        bool[] running = [data.Engine1Running, data.Engine2Running, data.Engine3Running, data.Engine4Running];
        bool[] reversing = [data.Engine1ReverseThrust, data.Engine2ReverseThrust, data.Engine3ReverseThrust, data.Engine4ReverseThrust];
        // Engines beyond EngineCount stay null: with EngineCount 2, only engines 1 and 2 are
        // filled.
        EngineData? Engine(int i) => i < data.EngineCount ? new EngineData { On = running[i], IsReversing = reversing[i] } : null;
        // A FlapsRatio of 0.25 gives FlapsPercent 25, and any speedbrake above zero counts as
        // spoilers out.
        var info = new AircraftConfigurationInfo
        {
            Config = new AircraftConfiguration
            {
                IsFullData = true,
                Lights = new AircraftConfigurationLights
                {
                    BeaconOn = data.BeaconLightsOn,
                    LandingOn = data.LandingLightsOn,
                    NavOn = data.NavLightsOn,
                    StrobeOn = data.StrobeLightsOn,
                    TaxiOn = data.TaxiLightsOn
                },
                Engines = new AircraftConfigurationEngines { Engine1 = Engine(0), Engine2 = Engine(1), Engine3 = Engine(2), Engine4 = Engine(3) },
                GearDown = data.GearDown,
                FlapsPercent = (int)Math.Round(data.FlapsRatio * 100),
                SpoilersOut = data.SpeedbrakeRatio > 0,
                OnGround = data.OnGround
            }
        };
        // Line endings are removed so the JSON is a single line. Comparing it with the last string
        // sent suppresses repeats when reports carry the same state.
        var json = JsonSerializer.Serialize(info, SourceGenerationContext.NewDefault.AircraftConfigurationInfo).ReplaceLineEndings(string.Empty);
        if (json == _lastConfiguration)
            return;
        _lastConfiguration = json;
        // The "*" recipient sends to every client, while an answer to a full request goes to the
        // asker by callsign.
        Send(PacketType.Config, Callsign, "*", json);
    }
}
