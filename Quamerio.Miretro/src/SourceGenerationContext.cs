/*
 * Declares a System.Text.Json source-generated serializer context that builds serialization
 * metadata at compile time for the listed configuration, network data, aircraft configuration and
 * update manifest types, which can then be passed to JsonSerializer instead of relying on
 * reflection.
 */
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Networking.Aip;
using Quamerio.Miretro.Networking.TypeCodes;
using Quamerio.Miretro.Networking.Aircraft.Configuration;
using Quamerio.Miretro.Updates;

namespace Quamerio.Miretro;

// These options apply to every listed type: output is indented, enums are written and read as
// names, and properties use camelCase names matched without regard to case. JSON members with no
// matching property are skipped rather than failing deserialization. Collection roots such as
// List<TypeCodeItem> need their own entry besides the element type.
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
#pragma warning disable CS8981
public partial class SourceGenerationContext : JsonSerializerContext
#pragma warning restore CS8981
{
}
