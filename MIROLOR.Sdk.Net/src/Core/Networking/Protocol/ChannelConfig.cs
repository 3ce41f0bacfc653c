using System.Text.Json.Serialization;

namespace MIROLOR.Sdk.Net.Core.Networking.Protocol
{
    /// <summary>
    /// Keys and tag for a channel, read from JSON with camelCase names and applied through
    /// SetChannelConfig.
    /// </summary>
    internal class ChannelConfig
    {
        /// <summary>
        /// Gets or sets the unique tag identifying this channel.
        /// </summary>
        [JsonPropertyName("channelTag")]
        public string ChannelTag { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets the AEAD key used for decrypting received transmissions.
        /// </summary>
        [JsonPropertyName("aeadReceiveKey")]
        public byte[] AeadReceiveKey { get; set; } = Array.Empty<byte>();

        /// <summary>
        /// Gets or sets the AEAD key used for encrypting outgoing transmissions.
        /// </summary>
        [JsonPropertyName("aeadTransmitKey")]
        public byte[] AeadTransmitKey { get; set; } = Array.Empty<byte>();
    }
}
