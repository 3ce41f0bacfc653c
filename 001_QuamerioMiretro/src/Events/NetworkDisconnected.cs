namespace Quamerio.Miretro.Events;

/// <summary>
/// The network session has ended; ConnectionLost is set when the user did not end it.
/// </summary>
public record NetworkDisconnected(bool ConnectionLost);
