namespace Servers;

/// <summary>
/// The stand-in's ports, each given as "--name value" with a default.
/// </summary>
public record StandInOptions(int HttpPort, int UdpPort, int NetworkPort)
{
    public const int DefaultHttpPort = 5080;
    public const int DefaultUdpPort = 50000;
    public const int DefaultNetworkPort = 6809;

    public static StandInOptions Parse(string[] args)
    {
        var values = new Dictionary<string, string>();
        for (var i = 0; i + 1 < args.Length; i += 2)
            values[args[i]] = args[i + 1];

        int Port(string name, int fallback) => values.TryGetValue(name, out var v) ? int.Parse(v) : fallback;
        return new StandInOptions(Port("--http-port", DefaultHttpPort), Port("--udp-port", DefaultUdpPort),
            Port("--fsd-port", DefaultNetworkPort));
    }
}
