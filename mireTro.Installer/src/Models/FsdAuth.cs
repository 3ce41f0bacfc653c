/*
 * JSON shapes for a credential exchange: the request sends cid and password, and the response
 * reports success, a token and an error message.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace mireTro.Installer.Models;

public record FsdAuthRequest(
    [property: JsonPropertyName("cid")] string Cid,
    [property: JsonPropertyName("password")] string Password
);

public record FsdAuthResponse(
    [property: JsonPropertyName("success")] bool Success,
    [property: JsonPropertyName("token")] string Token,
    [property: JsonPropertyName("error_msg")] string ErrorMsg
);
