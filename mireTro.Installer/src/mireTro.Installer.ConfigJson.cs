/*
 * Registers the installer's config and request/response models with System.Text.Json source
 * generation, so they serialize without runtime reflection. The attribute options shape the
 * context's own Default instance, while NewDefault builds a second instance with extra settings;
 * callers pick one through the instance they pass to the serializer.
 */
namespace mireTro.Installer
{
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(WriteIndented = true, UseStringEnumConverter = true, PropertyNameCaseInsensitive = true, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, UnmappedMemberHandling = global::System.Text.Json.Serialization.JsonUnmappedMemberHandling.Skip)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::mireTro.Installer.Config.MiretroConfig))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::mireTro.Installer.Models.FsdAuthRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::mireTro.Installer.Models.FsdAuthResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::mireTro.Installer.Models.ModelSetRequest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::mireTro.Installer.Models.ModelSetResponse))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::mireTro.Installer.Models.XplanePluginConfig))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::mireTro.Installer.Models.CslPackageEntry))]
    public partial class SourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
        /// <summary>
        /// Built once when the type is first used and shared afterwards; unlike the attribute
        /// options, it also allows trailing commas, leaves out null properties, and writes
        /// characters like &lt; or é unescaped.
        /// </summary>
        public static global::mireTro.Installer.SourceGenerationContext NewDefault { get; } = new global::mireTro.Installer.SourceGenerationContext(new global::System.Text.Json.JsonSerializerOptions
        {
            // A property ModelName is written as "modelName" but read from any casing, and unknown
            // JSON properties are skipped instead of failing.
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = global::System.Text.Json.JsonNamingPolicy.CamelCase,
            AllowTrailingCommas = true,
            UnmappedMemberHandling = global::System.Text.Json.Serialization.JsonUnmappedMemberHandling.Skip,
            DefaultIgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull,
            Encoder = global::System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        });
    }
}
