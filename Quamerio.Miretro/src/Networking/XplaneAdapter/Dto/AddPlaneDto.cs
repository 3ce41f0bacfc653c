namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: a network aircraft to create, with its first position.
/// </summary>
public class AddPlaneDto
{
    public required string Callsign { get; init; }
    public required string TypeCode { get; init; }
    public string Airline { get; set; } = string.Empty;
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double AltitudeTrue { get; set; }
    public double Heading { get; set; }
    public double Bank { get; set; }
    public double Pitch { get; set; }
}
