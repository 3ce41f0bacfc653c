using System.Collections.Generic;
using System.Text.Json.Serialization;
using Quamerio.Miretro.Networking.Aip;
using Quamerio.Miretro.Networking.Aircraft.Configuration;
using Quamerio.Miretro.Networking.TypeCodes;

namespace Quamerio.Miretro
{
    [JsonSourceGenerationOptions(
        WriteIndented = true,
        UseStringEnumConverter = true,
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
        UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip)]
    [JsonSerializable(typeof(Config.MiretroConfig))]
    [JsonSerializable(typeof(AipData))]
    [JsonSerializable(typeof(AipStation))]
    [JsonSerializable(typeof(TypeCodeItem))]
    [JsonSerializable(typeof(List<TypeCodeItem>))]
    [JsonSerializable(typeof(Config.AppConfiguration))]
    [JsonSerializable(typeof(Config.QuamerioStatus))]
    [JsonSerializable(typeof(AircraftConfigurationInfo))]
    [JsonSerializable(typeof(AircraftConfiguration))]
    [JsonSerializable(typeof(AircraftConfigurationEngines))]
    [JsonSerializable(typeof(AircraftConfigurationLights))]
    [JsonSerializable(typeof(EngineData))]
    [JsonSerializable(typeof(System.Text.Json.Nodes.JsonObject))]
    [JsonSerializable(typeof(Updates.VersionManifest))]
    [JsonSerializable(typeof(Updates.ChannelVersionInfo))]
    [JsonSerializable(typeof(Updates.PlatformAssets))]
    [JsonSerializable(typeof(Updates.InstallerAsset))]
    [JsonSerializable(typeof(Updates.ClientPackages))]
    [JsonSerializable(typeof(Updates.PluginPackages))]
    public partial class SourceGenerationContext : JsonSerializerContext
    {
    }
}
