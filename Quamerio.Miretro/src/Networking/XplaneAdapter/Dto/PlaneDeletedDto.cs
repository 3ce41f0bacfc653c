namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Simulator to client: the network aircraft was removed from the simulator.
/// </summary>
public class PlaneDeletedDto
{
    public string Callsign { get; set; } = string.Empty;
}
