/*
 * Carries the channel tag, sequence and crypto mode that Channel.Encapsulate serializes with
 * MessagePack before each payload and authenticates as associated data; Decapsulate reads it back
 * to choose decryption.
 */
using MIROLOR.Sdk.Net.Core.Networking.Crypto;
using Nerdbank.MessagePack;
using PolyType;

namespace MIROLOR.Sdk.Net.Core.Networking.Protocol
{
    [GenerateShape]
    internal partial class Header
    {
        /// <summary>
        /// Defaults to Undefined mode, which Decapsulate rejects.
        /// </summary>
        public Header()
        {
            ChannelTag = string.Empty;
            Sequence = 0;
            Mode = CryptoDtoMode.Undefined;
        }

        public Header(string channelTag, ulong sequence, CryptoDtoMode mode)
        {
            ChannelTag = channelTag ?? string.Empty;
            Sequence = sequence;
            Mode = mode;
        }

        /// <summary>
        /// These integer keys set the serialized layout, so sender and receiver must use the same
        /// keys.
        /// </summary>
        [Key(0)]
        public string ChannelTag { get; set; }

        [Key(1)]
        public ulong Sequence { get; set; }

        [Key(2)]
        public CryptoDtoMode Mode { get; set; }
    }
}
