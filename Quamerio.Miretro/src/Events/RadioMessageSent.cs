namespace Quamerio.Miretro.Events;

/// <summary>
/// Text the user sends on the transmitting frequencies.
/// </summary>
public record RadioMessageSent(
    string Message);
