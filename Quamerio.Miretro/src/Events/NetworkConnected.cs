namespace Quamerio.Miretro.Events;

/// <summary>
/// The network session is up; IsTowerView marks a tower view session, which has no voice.
/// </summary>
public record NetworkConnected(
    string Callsign,
    string? Selcal,
    bool IsObserver,
    bool IsTowerView);
