namespace Quamerio.Miretro.Events;

/// <summary>
/// SELCAL alert from From on the given network frequencies.
/// </summary>
public record SelcalAlertReceived(
    string From,
    List<int> Frequencies);
