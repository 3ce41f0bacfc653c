namespace Quamerio.Miretro.Networking.Aircraft;

public interface INetworkAircraftManager
{
    /// <summary>
    /// The network pilot with this callsign, or null when none is known.
    /// </summary>
    NetworkAircraft? GetAircraft(string callsign);
}
