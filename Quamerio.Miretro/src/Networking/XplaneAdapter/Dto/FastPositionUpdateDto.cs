namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: the position and velocities of a network aircraft; altitudes in metres, angles in degrees.
/// </summary>
public class FastPositionUpdateDto
{
    public required string Callsign { get; init; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    public double AltitudeTrue { get; set; }
    public double AltitudeAgl { get; set; }
    public double Heading { get; set; }
    public double Bank { get; set; }
    public double Pitch { get; set; }
    public double VelocityX { get; set; }
    public double VelocityY { get; set; }
    public double VelocityZ { get; set; }
    public double VelocityPitch { get; set; }
    public double VelocityHeading { get; set; }
    public double VelocityBank { get; set; }
    public double NoseWheelAngle { get; set; }
    public double GroundSpeed { get; set; }
}
