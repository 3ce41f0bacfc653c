namespace Quamerio.Miretro.Events;

/// <summary>
/// Asks the network for the ATIS of the controller named in Callsign.
/// </summary>
public record RequestControllerAtis(
    string Callsign);
