using Quamerio.Miretro.Config;
using Quamerio.Miretro.Networking.Aip;
using Quamerio.Miretro.Networking.TypeCodes;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Quamerio.Miretro.Updates;

namespace Quamerio.Miretro
{
    [JsonSerializable(typeof(MiretroConfig))]
    [JsonSerializable(typeof(AipData))]
    [JsonSerializable(typeof(AipStation))]
    [JsonSerializable(typeof(TypeCodeItem))]
    [JsonSerializable(typeof(List<TypeCodeItem>))]
    [JsonSerializable(typeof(AppConfiguration))]
    [JsonSerializable(typeof(QuamerioStatus))]
    [JsonSerializable(typeof(Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo))]
    [JsonSerializable(typeof(Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfiguration))]
    [JsonSerializable(typeof(Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines))]
    [JsonSerializable(typeof(Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationLights))]
    [JsonSerializable(typeof(Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData))]
    [JsonSerializable(typeof(JsonObject))]
    [JsonSerializable(typeof(VersionManifest))]
    [JsonSerializable(typeof(ChannelVersionInfo))]
    [JsonSerializable(typeof(PlatformAssets))]
    [JsonSerializable(typeof(InstallerAsset))]
    [JsonSerializable(typeof(ClientPackages))]
    [JsonSerializable(typeof(PluginPackages))]
    [JsonSourceGenerationOptions(WriteIndented = true, UseStringEnumConverter = true, PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip)]
    public partial class SourceGenerationContext : JsonSerializerContext;
}
