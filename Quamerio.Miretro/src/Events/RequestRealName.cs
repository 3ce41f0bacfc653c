namespace Quamerio.Miretro.Events;

/// <summary>
/// Asks the network for the real name behind Callsign.
/// </summary>
public record RequestRealName(
    string Callsign);
