using System;

namespace Quamerio.Miretro.Voice
{
    /// <summary>
    /// A station that recently transmitted on a frequency, with the time it was last seen
    /// and whether it is still active.
    /// </summary>
    public sealed record RecentTransmission(
        string Callsign,
        uint Frequency,
        DateTime LastSeenUtc,
        bool IsActive);
}
