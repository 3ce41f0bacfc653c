namespace Quamerio.Miretro.Networking.Aircraft;

/// <summary>
/// Where a network aircraft is and how it sits; angles in degrees.
/// </summary>
public class AircraftVisualState
{
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double Altitude { get; set; }
    public double Pitch { get; set; }
    public double Bank { get; set; }
    public double Heading { get; set; }
}
