namespace Quamerio.Miretro.Events;

/// <summary>
/// Opens a private chat with the station named in To.
/// </summary>
public record StartChatSession(
    string To);
