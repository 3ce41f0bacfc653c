namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: opens a private chat with To.
/// </summary>
public class StartChatSessionDto
{
    public string To { get; set; } = string.Empty;
}
