namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: the configuration (lights, gear, flaps, engines) of a network aircraft; null members are unchanged.
/// </summary>
public class AircraftConfigDto
{
    public required string Callsign { get; init; }
    public bool? FullConfig { get; set; }
    public bool? OnGround { get; set; }
    public bool? EnginesOn { get; set; }
    public bool? EnginesReverseThrust { get; set; }
    public int? Engine1Rpm { get; set; }
    public int? Engine2Rpm { get; set; }
    public int? Engine3Rpm { get; set; }
    public int? Engine4Rpm { get; set; }
    public float? Flaps { get; set; }
    public bool? SpoilersDeployed { get; set; }
    public bool? GearDown { get; set; }
    public bool? BeaconLightOn { get; set; }
    public bool? LandingLightsOn { get; set; }
    public bool? NavLightsOn { get; set; }
    public bool? StrobeLightsOn { get; set; }
    public bool? TaxiLightsOn { get; set; }
}
