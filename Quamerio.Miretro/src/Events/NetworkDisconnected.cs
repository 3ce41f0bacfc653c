namespace Quamerio.Miretro.Events;

/// <summary>
/// The network session has ended; Unintentional is set when the user's Disconnect did not end it
/// (a lost connection or the server's kill).
/// </summary>
public record NetworkDisconnected(bool Unintentional);
