namespace Quamerio.Miretro.Events;

/// <summary>
/// Carries no data; the network session has ended.
/// </summary>
public record NetworkDisconnected;
