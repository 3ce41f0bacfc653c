namespace Quamerio.Miretro.Events;

/// <summary>
/// A network aircraft now exists in the simulator.
/// </summary>
public record PlaneAdded(
    string Callsign);
