namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: the client is connected to the network under this callsign.
/// </summary>
public class ConnectedDto
{
    public required string Callsign { get; init; }
    public string Selcal { get; set; } = string.Empty;
    public bool IsObserver { get; set; }
}
