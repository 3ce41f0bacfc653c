namespace Quamerio.Miretro.Events;

/// <summary>
/// The pilot named in From has left the network.
/// </summary>
public record DeletePilotReceived(
    string From);
