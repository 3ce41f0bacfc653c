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

/// <summary>
/// The kind of station a controller's callsign suffix names.
/// </summary>
public static class GroupTypes
{
    private static readonly (GroupType Type, string[] Suffixes)[] Suffixes =
    [
        (GroupType.Center, ["_CTR", "_FSS"]),
        (GroupType.ApproachDeparture, ["_APP", "_DEP"]),
        (GroupType.Tower, ["_TWR"]),
        (GroupType.Ground, ["_GND"]),
        (GroupType.ClearanceDelivery, ["_DEL"]),
        (GroupType.Atis, ["_ATIS"]),
        (GroupType.Ramp, ["_RMP"]),
        (GroupType.Observers, ["_OBS"])
    ];

    /// <summary>
    /// Null when the suffix names no kind of station.
    /// </summary>
    public static GroupType? Of(string callsign)
    {
        foreach (var (type, suffixes) in Suffixes)
        {
            if (suffixes.Any(suffix => callsign.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)))
                return type;
        }
        return null;
    }
}
