using System.Text.Json.Serialization;

namespace MIROLOR.Sdk.Net.Domain.Api;

/// <summary>
/// Represents a station returned from the API.
/// </summary>
public sealed class Station
{
    /// <summary>
    /// Gets or sets the station ID which is a callsign.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the station.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the frequency in Hz, such as 118000000.
    /// </summary>
    [JsonPropertyName("frequency")]
    public uint? Frequency { get; set; }

    /// <summary>
    /// Gets or sets the alternative frequency for the station, such as NAV1 110.200 and ILS 110100000.
    /// </summary>
    [JsonPropertyName("frequencyAlias")]
    public uint? FrequencyAlias { get; set; }
}
