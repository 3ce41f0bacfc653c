using Quamerio.Miretro.Networking.Aircraft;

namespace Quamerio.Miretro.Events;

/// <summary>
/// A network aircraft's periodic position report; From names it.
/// </summary>
public record SlowPositionUpdateReceived(
    string From,
    AircraftVisualState VisualState,
    double GroundSpeed);
