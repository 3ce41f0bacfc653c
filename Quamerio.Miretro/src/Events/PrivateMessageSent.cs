namespace Quamerio.Miretro.Events;

/// <summary>
/// A private message sent to To; a null Message only opens the chat.
/// </summary>
public record PrivateMessageSent(
    string To,
    string? Message);
