namespace Quamerio.Miretro.Events;

/// <summary>
/// A network aircraft has been removed from the simulator.
/// </summary>
public record PlaneDeleted(
    string Callsign);
