namespace Quamerio.Miretro.Updates;

/// <summary>
/// Only Beta is sent to the wizard as "beta". Every other value is sent as "stable".
/// </summary>
public enum UpdateChannel
{
    Stable,
    Beta
}
