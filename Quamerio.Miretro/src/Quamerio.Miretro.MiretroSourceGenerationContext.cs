/*
 * Declares the System.Text.Json source-generated serializer context for configuration, status,
 * station data, type-code lists, aircraft configuration and update-manifest types. The class is
 * partial: the source generator fills in its body at build time, and one shared set of options
 * applies to every listed type. Callers pass the generated type-info properties, such as
 * SourceGenerationContext.Default.MiretroConfig, to JsonSerializer, so no runtime reflection is
 * needed.
 */
namespace Quamerio.Miretro
{
    // Under these options a property named EngineCount is written as "engineCount", and reading
    // also accepts "ENGINECOUNT". Enums are read and written by name, and output is indented. JSON
    // members with no matching property are skipped rather than raising an error. Metadata is
    // generated only for the listed root types and the types reachable from them, so a new
    // top-level type needs its own attribute line. List<TypeCodeItem> has its own line so that a
    // bare JSON array can be read directly, and JsonObject allows untyped documents to go through
    // the same context.
    [global::System.Text.Json.Serialization.JsonSourceGenerationOptionsAttribute(WriteIndented = true, UseStringEnumConverter = true, PropertyNameCaseInsensitive = true, PropertyNamingPolicy = global::System.Text.Json.Serialization.JsonKnownNamingPolicy.CamelCase, UnmappedMemberHandling = global::System.Text.Json.Serialization.JsonUnmappedMemberHandling.Skip)]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Config.MiretroConfig))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Networking.Aip.AipData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Networking.Aip.AipStation))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Networking.TypeCodes.TypeCodeItem))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Collections.Generic.List<global::Quamerio.Miretro.Networking.TypeCodes.TypeCodeItem>))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Config.AppConfiguration))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Config.QuamerioStatus))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfiguration))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationLights))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::System.Text.Json.Nodes.JsonObject))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Updates.VersionManifest))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Updates.ChannelVersionInfo))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Updates.PlatformAssets))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Updates.InstallerAsset))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Updates.ClientPackages))]
    [global::System.Text.Json.Serialization.JsonSerializableAttribute(typeof(global::Quamerio.Miretro.Updates.PluginPackages))]
    public partial class SourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext
    {
    }
}
