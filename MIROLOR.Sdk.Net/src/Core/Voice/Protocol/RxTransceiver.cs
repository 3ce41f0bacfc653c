/*
 * Transceiver entries used in voice messages: a received entry carries an id, frequency and
 * distance ratio, while a transmit entry carries only the id given to its constructor.
 */
using Nerdbank.MessagePack;

using PolyType;

namespace MIROLOR.Sdk.Net.Core.Voice.Protocol;

[GenerateShape]
internal partial class RxTransceiver {
    [Key(0)]
    public uint Id { get; set; }
    [Key(1)]
    public uint Frequency { get; set; }
    [Key(2)]
    public double DistanceRatio { get; set; }
}

[GenerateShape]
internal partial class TxTransceiver {
    public TxTransceiver(uint id) {
        Id = id;
    }

    [Key(0)]
    public uint Id { get; set; }
}
