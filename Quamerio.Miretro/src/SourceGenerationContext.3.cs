namespace Quamerio.Miretro;

using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;
using System.Diagnostics.CodeAnalysis;
using Quamerio.Miretro.Networking.Aircraft.Configuration;
using Quamerio.Miretro.Networking.Aircraft;
using Quamerio.Miretro.Networking.TypeCodes;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Updates;
using System.Text.Json.Nodes;
using Quamerio.Miretro.Networking.Aip;
using Quamerio.Network;


public partial class SourceGenerationContext : global::System.Text.Json.Serialization.JsonSerializerContext, global::System.Text.Json.Serialization.Metadata.IJsonTypeInfoResolver
{
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AircraftConfigurationEnginesPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[5];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines),
            Converter = null,
            Getter = static obj => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines)obj).Engine1,
            Setter = static (obj, value) => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines)obj).Engine1 = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Engine1",
            JsonPropertyName = "1",
            AttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines).GetProperty("Engine1", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData>(options, info0);

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines),
            Converter = null,
            Getter = static obj => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines)obj).Engine2,
            Setter = static (obj, value) => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines)obj).Engine2 = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Engine2",
            JsonPropertyName = "2",
            AttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines).GetProperty("Engine2", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData>(options, info1);

        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines),
            Converter = null,
            Getter = static obj => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines)obj).Engine3,
            Setter = static (obj, value) => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines)obj).Engine3 = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Engine3",
            JsonPropertyName = "3",
            AttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines).GetProperty("Engine3", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData>(options, info2);

        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines),
            Converter = null,
            Getter = static obj => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines)obj).Engine4,
            Setter = static (obj, value) => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines)obj).Engine4 = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Engine4",
            JsonPropertyName = "4",
            AttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines).GetProperty("Engine4", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData>(options, info3);

        var info4 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines),
            Converter = null,
            Getter = null,
            Setter = null,
            IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "HasEngines",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines).GetProperty("HasEngines", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[4] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info4);


        return properties;
    }

    private void AircraftConfigurationEnginesSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WritePropertyName(EncodedPropName_31);
        EngineDataSerializeHandler(writer, value.Engine1);
        writer.WritePropertyName(EncodedPropName_32);
        EngineDataSerializeHandler(writer, value.Engine2);
        writer.WritePropertyName(EncodedPropName_33);
        EngineDataSerializeHandler(writer, value.Engine3);
        writer.WritePropertyName(EncodedPropName_34);
        EngineDataSerializeHandler(writer, value.Engine4);

        writer.WriteEndObject();
    }

    /// <summary>
    /// Defines the source generated JSON serialization contract metadata for a given type.
    /// </summary>
#if !EXCLUDE_CODEGEN_WARNING
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Text.Json.SourceGeneration", "10.0.14.42308")]
#endif
    public global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo> AircraftConfigurationInfo
    {
        get => _AircraftConfigurationInfo ??= (global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo>)Options.GetTypeInfo(typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo));
    }

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo> Create_AircraftConfigurationInfo(global::System.Text.Json.JsonSerializerOptions options)
    {

        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo>? jsonTypeInfo))
        {
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo>
            {
                ObjectCreator = static () => new global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => AircraftConfigurationInfoPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = AircraftConfigurationInfoSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;

        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    private static global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[] AircraftConfigurationInfoPropInit(global::System.Text.Json.JsonSerializerOptions options)
    {
        var properties = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfo[4];

        var info0 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::System.String>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo),
            Converter = null,
            Getter = static obj => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo)obj).Request,
            Setter = static (obj, value) => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo)obj).Request = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Request",
            JsonPropertyName = "request",
            AttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo).GetProperty("Request", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::System.String), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[0] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::System.String>(options, info0);

        var info1 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfiguration>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo),
            Converter = null,
            Getter = static obj => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo)obj).Config,
            Setter = static (obj, value) => ((global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo)obj).Config = value,
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Config",
            JsonPropertyName = "config",
            AttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo).GetProperty("Config", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfiguration), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[1] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfiguration>(options, info1);

        var info2 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo),
            Converter = null,
            Getter = null,
            Setter = null,
            IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "HasConfig",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo).GetProperty("HasConfig", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[2] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info2);

        var info3 = new global::System.Text.Json.Serialization.Metadata.JsonPropertyInfoValues<bool>
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo),
            Converter = null,
            Getter = null,
            Setter = null,
            IgnoreCondition = global::System.Text.Json.Serialization.JsonIgnoreCondition.Always,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "IsFullRequest",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo).GetProperty("IsFullRequest", global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, typeof(bool), global::System.Array.Empty<global::System.Type>(), null)
        };
        properties[3] = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreatePropertyInfo<bool>(options, info3);


        return properties;
    }

    private void AircraftConfigurationInfoSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo? value)
    {
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();
        writer.WriteString(PropName_request, value.Request);
        writer.WritePropertyName(PropName_config);
        AircraftConfigurationSerializeHandler(writer, value.Config);

        writer.WriteEndObject();
    }

    private global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationLights> Create_AircraftConfigurationLights(global::System.Text.Json.JsonSerializerOptions options)
    {

        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationLights>(options, out global::System.Text.Json.Serialization.Metadata.JsonTypeInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationLights>? jsonTypeInfo))
        {
            var objectInfo = new global::System.Text.Json.Serialization.Metadata.JsonObjectInfoValues<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationLights>
            {
                ObjectCreator = static () => new global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationLights(),
                ObjectWithParameterizedConstructorCreator = null,
                PropertyMetadataInitializer = _ => AircraftConfigurationLightsPropInit(options),
                ConstructorParameterMetadataInitializer = null,
                ConstructorAttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationLights).GetConstructor(global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic, null, global::System.Array.Empty<global::System.Type>(), null),
                SerializeHandler = AircraftConfigurationLightsSerializeHandler
            };

            jsonTypeInfo = global::System.Text.Json.Serialization.Metadata.JsonMetadataServices.CreateObjectInfo<global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationLights>(options, objectInfo);
            jsonTypeInfo.NumberHandling = null;

        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
}
