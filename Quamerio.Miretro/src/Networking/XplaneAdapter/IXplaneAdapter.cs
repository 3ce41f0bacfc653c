/*
 * Describes the client's link to the simulator plugin. The properties expose the state last
 * reported over that link. The methods push transponder, radio and network-aircraft changes to the
 * simulator.
 */
using Quamerio.Miretro.Networking.XplaneAdapter.Dto;
using Quamerio.Miretro.Networking.XplaneAdapter.Types;

namespace Quamerio.Miretro.Networking.XplaneAdapter;

/// <summary>
/// The link to the simulator's plugin.
/// </summary>
public interface IXplaneAdapter
{
    bool IsXplaneConnected { get; }
    bool ReplayModeEnabled { get; }
    string? AircraftIcaoCode { get; }
    /// <summary>
    /// This can be null, as can AircraftIcaoCode, so callers check both before use.
    /// </summary>
    RadioStackState? CurrentRadioStack { get; }

    /// <summary>
    /// Null until the plugin has told its version on the current link.
    /// </summary>
    PluginReloadCapability? PluginReload { get; }

    void SetTransponderMode(TransponderMode mode);
    void SetTransponderCode(int code);
    void TriggerTransponderIdent();

    void UpdateComHeadsetState(int radio, bool enabled);
    void UpdateRadioRxState(int radio, bool active);
    void UpdateSplitAudioChannelsState(bool enabled);
    void UpdateStationCallsign(int radio, string callsign);
    void UpdateVuLevel(float level);

    /// <summary>
    /// Network aircraft are keyed by callsign. The DTOs for AddPlane, UpdatePlanePosition,
    /// UpdatePlaneConfig and DeletePlane each require one.
    /// </summary>
    void AddPlane(AddPlaneDto plane);
    void UpdatePlanePosition(FastPositionUpdateDto position);
    void UpdatePlaneConfig(AircraftConfigDto config);
    void DeletePlane(DeletePlaneDto plane);
    void RemoveAllPlanes();
    void ClearNearbyAtc();
}
