/*
 * Keep-alive message named "H" that carries only the callsign, which every initializer must set
 * because it is required.
 */
using MIROLOR.Sdk.Net.Core.Networking.Protocol;

using Nerdbank.MessagePack;

using PolyType;

namespace MIROLOR.Sdk.Net.Core.Voice.Protocol;

[GenerateShape]
internal partial class Heartbeat : INamedDto {
    public string GetName() => "H";

    [Key(0)]
    public required string Callsign { get; set; }
}
