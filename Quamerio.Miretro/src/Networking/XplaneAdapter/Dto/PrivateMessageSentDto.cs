namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: a private message the user sent to To.
/// </summary>
public class PrivateMessageSentDto
{
    public string To { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}
