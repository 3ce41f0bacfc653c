namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: the client left the network.
/// </summary>
public class DisconnectedDto
{
}
