/*
 * Supplies compile-time System.Text.Json metadata for the listed types, which include
 * configuration, AIP station data, type-code lists, aircraft configuration pieces, update
 * manifests and raw JsonObject trees, so those types can be serialized without runtime reflection.
 * The attribute options set camelCase names, case-insensitive reading, string enums, indented
 * output and skipping of unknown JSON members.
 */
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Networking.Aip;
using Quamerio.Miretro.Networking.Aircraft.Configuration;
using Quamerio.Miretro.Networking.TypeCodes;
using Quamerio.Miretro.Updates;

namespace Quamerio.Miretro
{
    [JsonSourceGenerationOptions(WriteIndented = true, UseStringEnumConverter = true, PropertyNameCaseInsensitive = true, PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase, UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip)]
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
        /// <summary>
        /// Built once and shared, this instance runs on the options object given here rather than
        /// on the attribute's. Beyond the attribute's naming, casing, indenting and unknown-member
        /// settings, it accepts trailing commas, leaves out null-valued properties when writing,
        /// and writes HTML-sensitive and non-ASCII characters unescaped.
        /// </summary>
        public static SourceGenerationContext NewDefault { get; } = new SourceGenerationContext(new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNameCaseInsensitive = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            AllowTrailingCommas = true,
            UnmappedMemberHandling = JsonUnmappedMemberHandling.Skip,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        });
    }
}
