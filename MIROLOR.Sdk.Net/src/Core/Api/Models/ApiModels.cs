using System.Text.Json.Serialization;

using MIROLOR.Sdk.Net.Core.Networking.Protocol;

namespace MIROLOR.Sdk.Net.Core.Api.Models;

/// <summary>
/// The voice API's answer to a callsign registration: where to send voice and with which keys.
/// </summary>
internal sealed class PostCallsignResponse
{
    public VoiceServer? VoiceServer { get; set; }
}

internal sealed class VoiceServer
{
    /// <summary>
    /// "host:port" of the UDP voice server.
    /// </summary>
    public string AddressIpV4 { get; set; } = string.Empty;

    public ChannelConfig? ChannelConfig { get; set; }
}

/// <summary>
/// Transceivers whose received audio is retransmitted on the others of the group.
/// </summary>
internal sealed class CrossCoupleGroup
{
    public uint Id { get; set; }

    public List<uint> TransceiverIds { get; set; } = [];
}

/// <summary>
/// The sign-in service's request and answer: {"cid", "password"} to {"success", "token", "error_msg"}.
/// </summary>
internal sealed record SignInRequest([property: JsonPropertyName("cid")] string Cid, [property: JsonPropertyName("password")] string Password);

internal sealed record SignInResponse(
    [property: JsonPropertyName("success")] bool Success,
    [property: JsonPropertyName("token")] string? Token,
    [property: JsonPropertyName("error_msg")] string? ErrorMsg);
