namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Either way: the link's keep-alive; the other side answers with TransportHeartbeatAckDto.
/// </summary>
public class TransportHeartbeatDto
{
}
