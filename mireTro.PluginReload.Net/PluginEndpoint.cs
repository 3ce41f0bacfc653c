using System.Globalization;

namespace mireTro.PluginReload.Net;

/// <summary>
/// Where the running plugin's hot-reload endpoint listens, given as "host:port".
/// </summary>
public sealed record PluginEndpoint(string Host, int Port)
{
    public static bool TryParse(string? value, out PluginEndpoint endpoint)
    {
        endpoint = null!;
        // Splits at the last colon, so "[::1]:5000" gives host "::1" (brackets trimmed below) and
        // port 5000.
        var separator = value?.LastIndexOf(':') ?? -1;
        // Rejects null, a value with no colon, and an empty host such as ":80". NumberStyles.None
        // refuses signs and spaces.
        if (separator <= 0
            || !int.TryParse(value![(separator + 1)..], NumberStyles.None, CultureInfo.InvariantCulture, out var port)
            || port is < 1 or > 65535)
            return false;

        endpoint = new PluginEndpoint(value[..separator].Trim('[', ']'), port);
        return true;
    }

    public override string ToString() => $"{Host}:{Port}";
}
