namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Either way: the answer to a TransportHeartbeatDto.
/// </summary>
public class TransportHeartbeatAckDto
{
}
