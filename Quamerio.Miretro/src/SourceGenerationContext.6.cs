/*
 * Supplies System.Text.Json metadata for a fixed set of application types, plus int, int?, string
 * and other primitives. The explicit IJsonTypeInfoResolver.GetTypeInfo matches the requested type
 * exactly and hands it to a matching Create_ method. Every Create_ method shown first asks
 * TryGetTypeInfoForRuntimeCustomConverter whether a converter in the options' Converters list
 * handles the type, and builds its own metadata only when none does. VersionManifest metadata
 * pairs a two-argument constructor with read-only properties. Writing goes through
 * VersionManifestSerializeHandler, which hands each nested value to
 * ChannelVersionInfoSerializeHandler. The NullableInt32 property caches its lookup in
 * _NullableInt32.
 */
#pragma warning disable CS0162
#pragma warning disable CS0219
#pragma warning disable CS1591

#nullable disable annotations // Nullable annotations applied to internal code.

namespace Quamerio.Miretro;

using global::System.Text.Json;
using global::System.Text.Json.Serialization;
using global::System.Text.Json.Serialization.Metadata;
using global::Quamerio.Miretro.Config;
using global::Quamerio.Miretro.Networking;
using global::Quamerio.Miretro.Networking.Aip;
using global::Quamerio.Miretro.Updates;
using global::Quamerio.Miretro.Networking.TypeCodes;
using global::Quamerio.Miretro.Networking.Aircraft.Configuration;
using System;
using System.Collections.Generic;

public partial class SourceGenerationContext : JsonSerializerContext, IJsonTypeInfoResolver
{
    /// <summary>
    /// Returns the static s_defaultOptions as the options this context reports as its defaults,
    /// whatever options an instance was constructed with.
    /// </summary>
    protected override JsonSerializerOptions? GeneratedSerializerOptions { get; } = s_defaultOptions;

    /// <summary>
    /// The base JsonSerializerContext constructor binds the given options to this context, so
    /// Options in this class refers to them.
    /// </summary>
    public SourceGenerationContext(JsonSerializerOptions options) : base(options)
    {
    }

    /// <summary>
    /// Builds VersionManifest metadata, unless a converter in options already handles
    /// VersionManifest, in which case that converter's value info is used as is.
    /// </summary>
    private JsonTypeInfo<global::Quamerio.Miretro.Updates.VersionManifest> Create_VersionManifest(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::Quamerio.Miretro.Updates.VersionManifest>(options, out JsonTypeInfo<global::Quamerio.Miretro.Updates.VersionManifest> jsonTypeInfo))
        {
            // ObjectCreator is null because instances come only from the two-argument constructor.
            // On read, the Stable and Beta values are gathered first and then passed as args[0]
            // and args[1], matching the Position values in VersionManifestCtorParamInit.
            JsonObjectInfoValues<global::Quamerio.Miretro.Updates.VersionManifest> objectInfo = new()
            {
                ObjectCreator = null,
                ObjectWithParameterizedConstructorCreator = static args => new global::Quamerio.Miretro.Updates.VersionManifest((global::Quamerio.Miretro.Updates.ChannelVersionInfo)args[0], (global::Quamerio.Miretro.Updates.ChannelVersionInfo)args[1]),
                PropertyMetadataInitializer = _ => VersionManifestPropInit(options),
                ConstructorParameterMetadataInitializer = VersionManifestCtorParamInit,
                ConstructorAttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Updates.VersionManifest).GetConstructor(global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, [typeof(ChannelVersionInfo), typeof(ChannelVersionInfo)], null),
                SerializeHandler = VersionManifestSerializeHandler
            };

            jsonTypeInfo = JsonMetadataServices.CreateObjectInfo<global::Quamerio.Miretro.Updates.VersionManifest>(options, objectInfo);
            jsonTypeInfo.NumberHandling = default;
        }
        // Set on both paths, the converter-based one and the built one, so the returned info
        // always names this context as its resolver.
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }
    /// <summary>
    /// Describes the two properties in the order Stable, Beta. Each getter casts the boxed object
    /// back to VersionManifest. Each setter throws, because values reach the object only through
    /// the constructor, never by assignment after creation.
    /// </summary>
    private static JsonPropertyInfo[] VersionManifestPropInit(JsonSerializerOptions options)
    {
        var properties = new JsonPropertyInfo[2];

        var info0 = new JsonPropertyInfoValues<global::Quamerio.Miretro.Updates.ChannelVersionInfo>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quamerio.Miretro.Updates.VersionManifest),
            Converter = null,
            Getter = static obj => ((global::Quamerio.Miretro.Updates.VersionManifest)obj).Stable,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Stable",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Updates.VersionManifest).GetProperty("Stable", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Quamerio.Miretro.Updates.ChannelVersionInfo), global::System.Array.Empty<global::System.Type>(), null)
        };

        // Index 0 here and index 1 below fix the order in which the properties are described to
        // the serializer.
        properties[0] = JsonMetadataServices.CreatePropertyInfo(options, info0);

        var info1 = new JsonPropertyInfoValues<global::Quamerio.Miretro.Updates.ChannelVersionInfo>()
        {
            IsProperty = true,
            IsPublic = true,
            IsVirtual = false,
            DeclaringType = typeof(global::Quamerio.Miretro.Updates.VersionManifest),
            Converter = null,
            Getter = static obj => ((global::Quamerio.Miretro.Updates.VersionManifest)obj).Beta,
            Setter = static (obj, value) => throw new InvalidOperationException("Setting init-only properties is not supported in source generation mode."),
            IgnoreCondition = default,
            HasJsonInclude = false,
            IsExtensionData = false,
            NumberHandling = default,
            PropertyName = "Beta",
            JsonPropertyName = null,
            AttributeProviderFactory = static () => typeof(global::Quamerio.Miretro.Updates.VersionManifest).GetProperty("Beta", global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.Instance, null, typeof(global::Quamerio.Miretro.Updates.ChannelVersionInfo), global::System.Array.Empty<global::System.Type>(), null)
        };

        properties[1] = JsonMetadataServices.CreatePropertyInfo(options, info1);

        return properties;
    }
    /// <summary>
    /// Fast write path for VersionManifest. It must produce the same shape as the property
    /// metadata: one object with the Stable value written first, then the Beta value.
    /// </summary>
    private void VersionManifestSerializeHandler(global::System.Text.Json.Utf8JsonWriter writer, global::Quamerio.Miretro.Updates.VersionManifest? value)
    {
        // A null manifest is written as a JSON null literal, not an empty object.
        if (value == null)
        {
            writer.WriteNullValue();
            return;
        }

        writer.WriteStartObject();

        // PropName_stable and PropName_beta hold the property names used on this path. Each nested
        // ChannelVersionInfo, possibly null, is written by its own handler instead of going back
        // through the serializer.
        writer.WritePropertyName(PropName_stable);
        ChannelVersionInfoSerializeHandler(writer, value.Stable);
        writer.WritePropertyName(PropName_beta);
        ChannelVersionInfoSerializeHandler(writer, value.Beta);

        writer.WriteEndObject();
    }

    /// <summary>
    /// Describes the constructor's parameters for matching JSON properties to arguments by name.
    /// IsNullable true lets a JSON null be passed for either ChannelVersionInfo argument.
    /// </summary>
    private static JsonParameterInfoValues[] VersionManifestCtorParamInit() => new JsonParameterInfoValues[]
    {
        new()
        {
            // The names must match the property names in VersionManifestPropInit for values read
            // from JSON to reach the right argument.
            Name = "Stable",
            ParameterType = typeof(global::Quamerio.Miretro.Updates.ChannelVersionInfo),
            Position = 0,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true
        },
        new()
        {
            Name = "Beta",
            ParameterType = typeof(global::Quamerio.Miretro.Updates.ChannelVersionInfo),
            Position = 1,
            HasDefaultValue = false,
            DefaultValue = null,
            IsNullable = true
        }
    };
    /// <summary>
    /// Uses the built-in Int32Converter unless a converter in options claims int, for example one
    /// that reads numbers from strings.
    /// </summary>
    private JsonTypeInfo<int> Create_Int32(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<int>(options, out JsonTypeInfo<int> jsonTypeInfo))
        {
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<int>(options, JsonMetadataServices.Int32Converter);
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// The first access looks the metadata up through Options and stores it in _NullableInt32, and
    /// later accesses reuse it. The cast relies on Options returning the int? metadata for
    /// typeof(int?).
    /// </summary>
    public JsonTypeInfo<global::System.Nullable<int>> NullableInt32 => _NullableInt32 ??= (JsonTypeInfo<global::System.Nullable<int>>)Options.GetTypeInfo(typeof(global::System.Nullable<int>));

    private JsonTypeInfo<global::System.Nullable<int>> Create_NullableInt32(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<global::System.Nullable<int>>(options, out JsonTypeInfo<global::System.Nullable<int>> jsonTypeInfo))
        {
            // The nullable converter is obtained from options, so handling of the inner int goes
            // through whatever converter options give for int, and JSON null maps to an empty
            // int?.
            JsonConverter<int?> stringStringConverter0 = JsonMetadataServices.GetNullableConverter<int>(options);
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<global::System.Nullable<int>>(options, stringStringConverter0);
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    private JsonTypeInfo<string> Create_String(JsonSerializerOptions options)
    {
        if (!TryGetTypeInfoForRuntimeCustomConverter<string>(options, out JsonTypeInfo<string> jsonTypeInfo))
        {
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<string>(options, JsonMetadataServices.StringConverter);
        }
        jsonTypeInfo.OriginatingResolver = this;
        return jsonTypeInfo;
    }

    /// <summary>
    /// Uses TryGetTypeInfo, so a type that cannot be resolved yields null instead of an exception.
    /// </summary>
    public override JsonTypeInfo? GetTypeInfo(Type type)
    {
        Options.TryGetTypeInfo(type, out JsonTypeInfo? typeInfo);
        return typeInfo;
    }

    /// <summary>
    /// Returns true only when a converter in options handles TJsonMetadataType. The info is then a
    /// plain value info built around that converter, and none of the object metadata is used.
    /// </summary>
    private static bool TryGetTypeInfoForRuntimeCustomConverter<TJsonMetadataType>(JsonSerializerOptions options, out JsonTypeInfo<TJsonMetadataType> jsonTypeInfo)
    {
        JsonConverter? converter = GetRuntimeConverterForType(typeof(TJsonMetadataType), options);
        if (converter != null)
        {
            jsonTypeInfo = JsonMetadataServices.CreateValueInfo<TJsonMetadataType>(options, converter);
            return true;
        }

        // The out value is null on the false path, and every caller in this class assigns its own
        // metadata before touching it.
        jsonTypeInfo = null!;
        return false;
    }

    private static JsonConverter? GetRuntimeConverterForType(Type type, JsonSerializerOptions options)
    {
        // Scans in list order and stops at the first converter that accepts the type. If
        // converters at index 0 and 2 both accept int, index 0 is the one used.
        for (int i = 0; i < options.Converters.Count; i++)
        {
            JsonConverter? converter = options.Converters[i];
            // The null-conditional check skips null entries in the list instead of throwing.
            if (converter?.CanConvert(type) == true)
            {
                // CanConvert was just checked, so the expansion step is told not to repeat it.
                return ExpandConverter(type, converter, options, validateCanConvert: false);
            }
        }

        return null;
    }

    /// <summary>
    /// Turns a converter factory into the concrete converter for the type. A non-factory converter
    /// is returned unchanged.
    /// </summary>
    private static JsonConverter ExpandConverter(Type type, JsonConverter converter, JsonSerializerOptions options, bool validateCanConvert = true)
    {
        if (validateCanConvert && !converter.CanConvert(type))
        {
            throw new InvalidOperationException(string.Format("The converter '{0}' is not compatible with the type '{1}'.", converter.GetType(), type));
        }

        if (converter is JsonConverterFactory factory)
        {
            converter = factory.CreateConverter(type, options);
            // A factory that returns null or another factory is rejected, because nested factories
            // are not expanded a second time.
            if (converter is null || converter is JsonConverterFactory)
            {
                throw new InvalidOperationException(string.Format("The converter '{0}' cannot return null or a JsonConverterFactory instance.", factory.GetType()));
            }
        }

        return converter;
    }

    /// <summary>
    /// Matches by exact Type equality, so each type reaches at most one branch and the order of the
    /// checks does not change the result. Subclasses and other closed generics are not matched.
    /// </summary>
    JsonTypeInfo? IJsonTypeInfoResolver.GetTypeInfo(Type type, JsonSerializerOptions options)
    {
        if (type == typeof(bool))
        {
            return Create_Boolean(options);
        }

        if (type == typeof(global::System.Nullable<bool>))
        {
            return Create_NullableBoolean(options);
        }

        if (type == typeof(double))
        {
            return Create_Double(options);
        }

        // Only the closed type List<AipStation> matches; other List<T> instantiations are checked
        // separately or not at all.
        if (type == typeof(global::System.Collections.Generic.List<global::Quamerio.Miretro.Networking.Aip.AipStation>))
        {
            return Create_ListAipStation(options);
        }

        if (type == typeof(global::System.Collections.Generic.List<global::Quamerio.Miretro.Networking.TypeCodes.TypeCodeItem>))
        {
            return Create_ListTypeCodeItem(options);
        }

        if (type == typeof(global::System.Collections.Generic.List<string>))
        {
            return Create_ListString(options);
        }

        if (type == typeof(global::System.Text.Json.Nodes.JsonObject))
        {
            return Create_JsonObject(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Config.AppConfiguration))
        {
            return Create_AppConfiguration(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Config.QuamerioStatus))
        {
            return Create_QuamerioStatus(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Config.WindowPosition))
        {
            return Create_WindowPosition(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Config.MiretroConfig))
        {
            return Create_MiretroConfig(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Networking.Aip.AipData))
        {
            return Create_AipData(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Networking.Aip.AipStation))
        {
            return Create_AipStation(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfiguration))
        {
            return Create_AircraftConfiguration(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationEngines))
        {
            return Create_AircraftConfigurationEngines(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationInfo))
        {
            return Create_AircraftConfigurationInfo(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.AircraftConfigurationLights))
        {
            return Create_AircraftConfigurationLights(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Networking.Aircraft.Configuration.EngineData))
        {
            return Create_EngineData(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Networking.ConnectInfo))
        {
            return Create_ConnectInfo(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Networking.TypeCodes.TypeCodeItem))
        {
            return Create_TypeCodeItem(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Updates.ChannelVersionInfo))
        {
            return Create_ChannelVersionInfo(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Updates.ClientPackages))
        {
            return Create_ClientPackages(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Updates.InstallerAsset))
        {
            return Create_InstallerAsset(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Updates.PlatformAssets))
        {
            return Create_PlatformAssets(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Updates.PluginPackages))
        {
            return Create_PluginPackages(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Updates.UpdateChannel))
        {
            return Create_UpdateChannel(options);
        }

        if (type == typeof(global::Quamerio.Miretro.Updates.VersionManifest))
        {
            return Create_VersionManifest(options);
        }

        if (type == typeof(int))
        {
            return Create_Int32(options);
        }

        // int? is a distinct type from int, so it gets its own branch with nullable handling.
        if (type == typeof(int?))
        {
            return Create_NullableInt32(options);
        }

        if (type == typeof(string))
        {
            return Create_String(options);
        }

        // Returning null reports the type as unsupported by this resolver instead of throwing, and
        // the public GetTypeInfo passes that null on to its caller.
        return null;
    }
}
