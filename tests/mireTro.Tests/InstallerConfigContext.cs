using System.Text.Json;
using System.Text.Json.Serialization;

namespace mireTro.Installer;

// The part of the installer's JSON context that its config class uses, with the naming it sets.
[JsonSerializable(typeof(Config.MiretroConfig))]
internal partial class SourceGenerationContext : JsonSerializerContext
{
    public static SourceGenerationContext NewDefault { get; } = new(new JsonSerializerOptions
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    });
}
