namespace Quamerio.Miretro.Events;

/// <summary>
/// Text sent by the network server itself.
/// </summary>
public record ServerMessageReceived(
    string Message);
