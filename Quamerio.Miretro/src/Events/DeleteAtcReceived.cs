namespace Quamerio.Miretro.Events;

/// <summary>
/// The controller named in From has left the network.
/// </summary>
public record DeleteAtcReceived(
    string From);
