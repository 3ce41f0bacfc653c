namespace Quamerio.Miretro.Events;

/// <summary>
/// The station named in Callsign stopped transmitting on a tuned frequency (Hz).
/// </summary>
public record StationRxEnd(
    uint Frequency,
    string Callsign);
