namespace Quamerio.Miretro.Networking;

/// <summary>
/// The last connection's settings, saved in the config so the connect dialog can offer them again.
/// </summary>
public record ConnectInfo(
    string Callsign,
    string TypeCode,
    string SelCalCode,
    bool ObserverMode,
    bool TowerViewMode);
