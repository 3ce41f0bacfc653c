namespace Quamerio.Miretro.Networking.XplaneAdapter.Types;

/// <summary>
/// The values the simulator reports and takes; 2 and above reply with altitude (Mode C).
/// </summary>
public enum TransponderMode
{
    Standby = 0,
    On = 1,
    ModeC = 2,
    Alt = 3
}
