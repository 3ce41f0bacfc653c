using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Nodes;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Networking.Aip;
using Quamerio.Miretro.Networking.TypeCodes;
using Quamerio.Miretro.Networking.Aircraft.Configuration;
using Quamerio.Miretro.Updates;

namespace Quamerio.Miretro;

[JsonSourceGenerationOptions(
    WriteIndented = true,
    UseStringEnumConverter = true,
    PropertyNameCaseInsensitive = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip
)]
[JsonSerializable(typeof(MiretroConfig))]
[JsonSerializable(typeof(AipData))]
[JsonSerializable(typeof(AipStation))]
[JsonSerializable(typeof(TypeCodeItem))]
[JsonSerializable(typeof(List<TypeCodeItem>))]
[JsonSerializable(typeof(AppConfiguration))]
[JsonSerializable(typeof(QuamerioStatus))]
[JsonSerializable(typeof(AircraftConfigurationInfo))]
[JsonSerializable(typeof(AircraftConfiguration))]
[JsonSerializable(typeof(AircraftConfigurationEngines))]
[JsonSerializable(typeof(AircraftConfigurationLights))]
[JsonSerializable(typeof(EngineData))]
[JsonSerializable(typeof(JsonObject))]
[JsonSerializable(typeof(VersionManifest))]
[JsonSerializable(typeof(ChannelVersionInfo))]
[JsonSerializable(typeof(PlatformAssets))]
[JsonSerializable(typeof(InstallerAsset))]
[JsonSerializable(typeof(ClientPackages))]
[JsonSerializable(typeof(PluginPackages))]
public partial class SourceGenerationContext : JsonSerializerContext
{
}
