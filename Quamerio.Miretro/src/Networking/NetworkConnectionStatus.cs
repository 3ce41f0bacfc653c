/*
 * Stages NetworkManager's login moves through, ending back at Disconnected.
 */
namespace Quamerio.Miretro.Networking;

public enum NetworkConnectionStatus
{
    Disconnected,
    Connecting,
    Connected
}
