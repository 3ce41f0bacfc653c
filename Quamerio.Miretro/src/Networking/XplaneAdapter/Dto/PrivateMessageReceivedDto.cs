namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: a private message from From.
/// </summary>
public class PrivateMessageReceivedDto
{
    public string From { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}
