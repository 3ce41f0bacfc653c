/*
 * JSON body wrapping one token, serialized under the key token.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace mireTro.Installer.Models;

public record ModelSetRequest(
    [property: JsonPropertyName("token")] string Token
);
