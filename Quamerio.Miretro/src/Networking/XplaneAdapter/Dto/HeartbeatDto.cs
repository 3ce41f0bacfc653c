namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: the callsign the client is connected under.
/// </summary>
public class HeartbeatDto
{
    public string Callsign { get; set; } = string.Empty;
}
