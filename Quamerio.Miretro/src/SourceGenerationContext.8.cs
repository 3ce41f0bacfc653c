using System.Collections.Generic;
using System.Text.Json.Serialization;

using Quamerio.Miretro.Networking.Aircraft.Configuration;

namespace Quamerio.Miretro
{
    [JsonSourceGenerationOptions(WriteIndented = true, UseStringEnumConverter = true,
        PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase)]
    [JsonSerializable(typeof(Config.MiretroConfig))]
    [JsonSerializable(typeof(Networking.Aip.AipData))]
    [JsonSerializable(typeof(Networking.Aip.AipStation))]
    [JsonSerializable(typeof(Networking.TypeCodes.TypeCodeItem))]
    [JsonSerializable(typeof(List<Networking.TypeCodes.TypeCodeItem>))]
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
