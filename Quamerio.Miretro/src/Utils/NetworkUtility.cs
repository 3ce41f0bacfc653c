using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Quamerio.Miretro.Utils;

public static class NetworkUtility
{
    /// <summary>
    /// TryParse also accepts shorthand such as "10.1", so the dot count requires all four parts.
    /// </summary>
    public static bool IsValidIPv4(string ip)
    {
        if (!IPAddress.TryParse(ip, out var parsed))
        {
            return false;
        }

        // Check that the address is both a valid address and IPv4,
        // otherwise someone could submit e.g. ::ffff:c0a8:123, which is a valid address but not IPv4.
        return parsed.AddressFamily == AddressFamily.InterNetwork && ip.Count(c => c == '.') == 3;
    }
}
