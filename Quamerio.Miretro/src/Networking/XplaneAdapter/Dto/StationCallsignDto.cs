namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: the station heard on the radio named in Station.
/// </summary>
public class StationCallsignDto
{
    public string Callsign { get; set; } = string.Empty;
    public string Station { get; set; } = string.Empty;
}
