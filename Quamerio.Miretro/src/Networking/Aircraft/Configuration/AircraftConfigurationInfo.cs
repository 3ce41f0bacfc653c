using System.Text.Json.Serialization;

namespace Quamerio.Miretro.Networking.Aircraft.Configuration;

/// <summary>
/// The aircraft configuration JSON other clients exchange: a request ("full" asks for the whole
/// configuration) or a configuration.
/// </summary>
public class AircraftConfigurationInfo
{
    [JsonPropertyName("request")]
    public string? Request { get; set; }

    [JsonPropertyName("config")]
    public AircraftConfiguration? Config { get; set; }

    [JsonIgnore]
    public bool HasConfig => Config != null;

    [JsonIgnore]
    public bool IsFullRequest => Request == "full";
}

/// <summary>
/// Members left null are unchanged; IsFullData marks a configuration that holds them all.
/// </summary>
public class AircraftConfiguration
{
    public bool? IsFullData { get; set; }

    public AircraftConfigurationLights? Lights { get; set; }

    public AircraftConfigurationEngines? Engines { get; set; }

    public bool? GearDown { get; set; }

    public int? FlapsPercent { get; set; }

    public bool? SpoilersOut { get; set; }

    public bool? OnGround { get; set; }
}

public class AircraftConfigurationLights
{
    public bool? BeaconOn { get; set; }

    public bool? LandingOn { get; set; }

    public bool? NavOn { get; set; }

    public bool? StrobeOn { get; set; }

    public bool? TaxiOn { get; set; }
}

public class AircraftConfigurationEngines
{
    [JsonPropertyName("1")]
    public EngineData? Engine1 { get; set; }

    [JsonPropertyName("2")]
    public EngineData? Engine2 { get; set; }

    [JsonPropertyName("3")]
    public EngineData? Engine3 { get; set; }

    [JsonPropertyName("4")]
    public EngineData? Engine4 { get; set; }

    [JsonIgnore]
    public bool HasEngines => Engine1 != null || Engine2 != null || Engine3 != null || Engine4 != null;
}

public class EngineData
{
    public bool? On { get; set; }

    public bool? IsReversing { get; set; }
}
