using MessagePack;
using MessagePack.Resolvers;
using Quamerio.Miretro.Networking.XplaneAdapter.Dto;
using Quamerio.Miretro.Networking.XplaneAdapter.Types;

namespace Quamerio.Miretro.Networking.XplaneAdapter;

/// <summary>
/// Each datagram of the simulator link is one <see cref="DtoEnvelope"/>, written by the generated
/// resolver; the simulator stand-in compiles this file too.
/// </summary>
public static class DtoEnvelopeSerializer
{
    // The generated formatters take string, List and object (the envelope's Data, written by the
    // formatter of its class) from the standard resolver.
    private static readonly MessagePackSerializerOptions Options = MessagePackSerializerOptions.Standard.WithResolver(
        CompositeResolver.Create(GeneratedMessagePackResolver.Instance, StandardResolver.Instance));

    public static byte[] Serialize(object message)
    {
        return MessagePackSerializer.Serialize(new DtoEnvelope { Type = message.GetType().Name, Data = message }, Options);
    }

    /// <summary>
    /// Returns the message in the envelope, or null when Type names no message class.
    /// </summary>
    public static object? Deserialize(byte[] datagram)
    {
        var envelope = MessagePackSerializer.Deserialize<DtoEnvelope>(datagram, Options);
        var type = typeof(SimDataDto).Assembly.GetType($"{typeof(SimDataDto).Namespace}.{envelope.Type}");
        if (type == null)
            return null;

        // Data arrives as plain arrays and values; written again, they read as the named class.
        return MessagePackSerializer.Deserialize(type, MessagePackSerializer.Serialize(envelope.Data, Options), Options);
    }
}
