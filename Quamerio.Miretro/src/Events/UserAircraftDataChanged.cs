using Quamerio.Miretro.Networking.Aircraft;

namespace Quamerio.Miretro.Events;

/// <summary>
/// The user aircraft's position and motion from each sim data report.
/// </summary>
public record UserAircraftDataChanged(
    UserAircraftData Data);
