using System.Text.Json.Serialization;

using Nerdbank.MessagePack;

using PolyType;

namespace MIROLOR.Sdk.Net.Domain.Radio;

/// <summary>
/// One transceiver of a radio as the voice API receives it: its id, frequency in Hz and position.
/// </summary>
[GenerateShape]
public partial class Transceiver
{
    [Key(0)]
    [JsonPropertyName("ID")]
    public uint Id { get; set; }

    [Key(1)]
    [JsonPropertyName("Frequency")]
    public uint Frequency { get; set; }

    [Key(2)]
    [JsonPropertyName("LatDeg")]
    public double LatDeg { get; set; }

    [Key(3)]
    [JsonPropertyName("LonDeg")]
    public double LonDeg { get; set; }

    [Key(4)]
    [JsonPropertyName("HeightMslM")]
    public double HeightMslM { get; set; }

    [Key(5)]
    [JsonPropertyName("HeightAglM")]
    public double HeightAglM { get; set; }

    [Key(6)]
    [JsonPropertyName("Rco")]
    public bool Rco { get; set; }
}
