namespace Quamerio.Miretro.Bootstrapping;

/// <summary>
/// The kind of station a group of the controller list holds, in the list's order.
/// </summary>
public enum GroupType
{
    Center,
    ApproachDeparture,
    Tower,
    Ground,
    ClearanceDelivery,
    Atis,
    Ramp,
    Observers
}
