using Quamerio.Miretro.Networking.XplaneAdapter;

namespace Quamerio.Miretro.Events;

/// <summary>
/// The simulator reported radios that differ from the last report.
/// </summary>
public record RadioStackStateChanged(
    RadioStackState RadioStack);
