namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: a line for the simulator's messages window; Type is the MessageType value.
/// </summary>
public class MessagePostedDto
{
    public required string Message { get; init; }
    public int Type { get; set; }
}
