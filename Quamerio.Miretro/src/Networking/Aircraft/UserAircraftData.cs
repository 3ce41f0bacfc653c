namespace Quamerio.Miretro.Networking.Aircraft;

/// <summary>
/// The user aircraft's position and motion from the simulator: metres, degrees, metres per second
/// and radians per second.
/// </summary>
public record UserAircraftData(
    double Latitude,
    double Longitude,
    double AltitudeMslM,
    double AltitudeAglM,
    double PressureAltitude,
    double Pitch,
    double Bank,
    double Heading,
    double VelocityX,
    double VelocityY,
    double VelocityZ,
    double VelocityPitch,
    double VelocityHeading,
    double VelocityBank,
    double NoseWheelAngle,
    double GroundSpeed);
