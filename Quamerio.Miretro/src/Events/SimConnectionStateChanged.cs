namespace Quamerio.Miretro.Events;

/// <summary>
/// The simulator link went up or down.
/// </summary>
public record SimConnectionStateChanged(
    bool Connected);
