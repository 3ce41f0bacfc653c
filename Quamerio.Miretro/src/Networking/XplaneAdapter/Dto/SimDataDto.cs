/*
 * Holds one snapshot of the user aircraft, sent by the simulator plugin. It arrives in a
 * DtoEnvelope whose Type is this class's name. The fields are flat: radios, transponder, lights,
 * position, attitude, engines and simulator state sit side by side. Engine values use four fixed
 * numbered slots rather than a list.
 */
namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Simulator to client, every short period: the user aircraft's radios, transponder, lights, position (metres, degrees, radians per second), engines and simulator state. Frequencies are in Hz.
/// </summary>
public class SimDataDto
{
    public bool AvionicsPowerOn { get; set; }
    public int SelectedTxRadio { get; set; }
    public bool Com1RxEnabled { get; set; }
    public bool Com2RxEnabled { get; set; }
    /// <summary>
    /// Frequencies are in Hz, so 118.300 MHz arrives as 118300000. The largest int is about 2.1
    /// billion, so this fits.
    /// </summary>
    public int Com1Frequency { get; set; }
    public int Com2Frequency { get; set; }
    public double Com1AudioVolume { get; set; }
    public double Com2AudioVolume { get; set; }
    public int TransponderMode { get; set; }
    public bool IsTransponderIdenting { get; set; }
    public int TransponderCode { get; set; }
    public bool BeaconLightsOn { get; set; }
    public bool LandingLightsOn { get; set; }
    public bool TaxiLightsOn { get; set; }
    public bool NavLightsOn { get; set; }
    public bool StrobeLightsOn { get; set; }
    public double Latitude { get; set; }
    public double Longitude { get; set; }
    /// <summary>
    /// Elevation and Agl are both in metres. Elevation is measured from sea level and Agl from the
    /// ground below.
    /// </summary>
    public double Elevation { get; set; }
    public double Agl { get; set; }
    public double PressureAltitude { get; set; }
    public double BarometerSeaLevel { get; set; }
    public double AltimeterTemperatureError { get; set; }
    /// <summary>
    /// Theta, Psi and Phi follow the simulator's naming for pitch, heading and bank, in degrees.
    /// They map onto Pitch, Heading and Bank in FastPositionUpdateDto.
    /// </summary>
    public double Theta { get; set; }
    public double Psi { get; set; }
    public double Phi { get; set; }
    /// <summary>
    /// Velocities along the simulator's local axes.
    /// </summary>
    public double LocalVx { get; set; }
    public double LocalVy { get; set; }
    public double LocalVz { get; set; }
    /// <summary>
    /// QRad, RRad and PRad are the pitch, yaw and roll rates, in radians per second.
    /// </summary>
    public double QRad { get; set; }
    public double RRad { get; set; }
    public double PRad { get; set; }
    public double GroundSpeed { get; set; }
    public int EngineCount { get; set; }
    /// <summary>
    /// Each engine's running flag, reverse flag and RPM share a slot number from 1 to 4. Slots
    /// beyond the aircraft's engines still exist.
    /// </summary>
    public bool Engine1Running { get; set; }
    public bool Engine2Running { get; set; }
    public bool Engine3Running { get; set; }
    public bool Engine4Running { get; set; }
    public bool Engine1ReverseThrust { get; set; }
    public bool Engine2ReverseThrust { get; set; }
    public bool Engine3ReverseThrust { get; set; }
    public bool Engine4ReverseThrust { get; set; }
    public double Engine1Rpm { get; set; }
    public double Engine2Rpm { get; set; }
    public double Engine3Rpm { get; set; }
    public double Engine4Rpm { get; set; }
    public bool OnGround { get; set; }
    public bool GearDown { get; set; }
    public double FlapsRatio { get; set; }
    public double SpeedbrakeRatio { get; set; }
    public double NoseWheelAngle { get; set; }
    public bool PttPressed { get; set; }
    public bool ReplayModeEnabled { get; set; }
    public bool Paused { get; set; }
    public int XplaneVersionNumber { get; set; }
    public string AircraftName { get; set; } = string.Empty;
    public string AircraftIcaoCode { get; set; } = string.Empty;
    public bool SelcalMuteOverride { get; set; }
}
