namespace Quamerio.Miretro.Events;

/// <summary>
/// Real name reported for the station named in From.
/// </summary>
public record RealNameReceived(
    string From,
    string Name);
