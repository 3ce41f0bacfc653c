namespace Quamerio.Miretro.Networking.TypeCodes;

/// <summary>
/// One aircraft type: its ICAO type code, maker and model name.
/// </summary>
public record TypeCodeItem(
    string TypeCode,
    string Manufacturer,
    string Name);
