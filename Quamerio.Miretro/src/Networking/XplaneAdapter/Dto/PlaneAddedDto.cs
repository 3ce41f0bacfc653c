namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Simulator to client: the network aircraft now exists in the simulator.
/// </summary>
public class PlaneAddedDto
{
    public string Callsign { get; set; } = string.Empty;
}
