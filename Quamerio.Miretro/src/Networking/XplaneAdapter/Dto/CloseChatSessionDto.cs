namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: closes the private chat with To.
/// </summary>
public class CloseChatSessionDto
{
    public string To { get; set; } = string.Empty;
}
