namespace Quamerio.Miretro.Events;

/// <summary>
/// Radio text heard on the given network frequencies.
/// </summary>
public record IncomingRadioMessageReceived(
    int[] Frequencies,
    string From,
    string Message);
