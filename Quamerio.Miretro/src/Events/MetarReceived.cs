namespace Quamerio.Miretro.Events;

/// <summary>
/// A raw METAR report as the weather service returned it.
/// </summary>
public record MetarReceived(
    string Metar);
