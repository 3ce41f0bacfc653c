namespace Quamerio.Miretro.Events;

/// <summary>
/// The ATIS of the controller named in From, one entry per line.
/// </summary>
public record ControllerAtisReceived(
    string From,
    List<string> Lines);
