using System.Text.Json.Serialization;

namespace MIROLOR.Sdk.Net.Domain.Api;

/// <summary>
/// Represents a station transceiver returned from the API.
/// </summary>
public sealed class StationTransceiver
{
    /// <summary>
    /// Gets or sets the station transceiver ID.
    /// </summary>
    [JsonPropertyName("id")]
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name of the station on the transceiver.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the latitude of the transceiver in degrees.
    /// </summary>
    [JsonPropertyName("latDeg")]
    public double LatDeg { get; set; }

    /// <summary>
    /// Gets or sets the longitude of the transceiver in degrees.
    /// </summary>
    [JsonPropertyName("lonDeg")]
    public double LongDeg { get; set; }

    /// <summary>
    /// Gets or sets the height of the transceiver in meters, Mean Sea Level.
    /// </summary>
    [JsonPropertyName("heightMslM")]
    public double HeightMslM { get; set; }

    /// <summary>
    /// Gets or sets the height of the transceiver in meters, Above Ground Level (ground/terrain).
    /// </summary>
    [JsonPropertyName("heightAglM")]
    public double HeightAglM { get; set; }

    /// <summary>
    /// Gets or sets whether the transmitting station is above the receiving station, only valid for ground stations.
    /// </summary>
    [JsonPropertyName("rco")]
    public bool Rco { get; set; }
}
