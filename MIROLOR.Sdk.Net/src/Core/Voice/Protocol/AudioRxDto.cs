/*
 * Received-audio message named "AR". MessagePack serializes it by the integer keys 0 to 4, so
 * those keys, not the property names, set each field's wire position.
 */
using MIROLOR.Sdk.Net.Core.Networking.Protocol;

using Nerdbank.MessagePack;

using PolyType;

namespace MIROLOR.Sdk.Net.Core.Voice.Protocol;

[GenerateShape]
internal partial class AudioRxDto : INamedDto {
    [Key(0)]
    public string Callsign { get; set; } = string.Empty;

    [Key(1)]
    public uint SequenceCounter { get; set; }

    [Key(2)]
    public byte[] Audio { get; set; } = [];

    [Key(3)]
    public bool LastPacket { get; set; }

    [Key(4)]
    public RxTransceiver[] Transceivers { get; set; } = [];

    public string GetName() => "AR";
}
