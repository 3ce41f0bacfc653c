namespace Quamerio.Miretro.Networking.Aircraft;

/// <summary>
/// A pilot on the network as last reported; GroundSpeed in knots, altitude in feet.
/// </summary>
public class NetworkAircraft(string callsign)
{
    public string Callsign { get; } = callsign;
    public string TypeCode { get; set; } = string.Empty;
    public string Airline { get; set; } = string.Empty;
    public double GroundSpeed { get; set; }
    public AircraftVisualState? RemoteVisualState { get; set; }

    /// <summary>
    /// Whether the plane has been sent to the simulator.
    /// </summary>
    public bool IsInSimulator { get; set; }
}
