/*
 * Outgoing audio message named "AT". Its key layout matches the received-audio message, except
 * that the sequence counter is signed and the transceivers are a list of ids to transmit on.
 */
using MIROLOR.Sdk.Net.Core.Networking.Protocol;

using Nerdbank.MessagePack;

using PolyType;

namespace MIROLOR.Sdk.Net.Core.Voice.Protocol;

[GenerateShape]
internal partial class AudioTxOnTransceivers : INamedDto {
    public string GetName() => "AT";

    [Key(0)]
    public string Callsign { get; set; } = string.Empty;

    [Key(1)]
    public int SequenceCounter { get; set; }

    [Key(2)]
    public byte[] Audio { get; set; } = [];

    [Key(3)]
    public bool LastPacket { get; set; }

    [Key(4)]
    public List<TxTransceiver> Transceivers { get; set; } = [];
}
