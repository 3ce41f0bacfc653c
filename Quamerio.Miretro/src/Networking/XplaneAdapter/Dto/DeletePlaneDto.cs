namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: removes one network aircraft.
/// </summary>
public class DeletePlaneDto
{
    public required string Callsign { get; init; }
    public string Reason { get; set; } = string.Empty;
}
