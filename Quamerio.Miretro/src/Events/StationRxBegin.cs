namespace Quamerio.Miretro.Events;

/// <summary>
/// The station named in Callsign began transmitting on a tuned frequency (Hz).
/// </summary>
public record StationRxBegin(
    uint Frequency,
    string Callsign);
