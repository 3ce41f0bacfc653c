namespace Quamerio.Miretro.Events;

/// <summary>
/// Private message text from the station named in From.
/// </summary>
public record PrivateMessageReceived(
    string From,
    string Message);
