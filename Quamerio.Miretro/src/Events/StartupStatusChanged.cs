namespace Quamerio.Miretro.Events;

/// <summary>
/// Status text for the startup window.
/// </summary>
public record StartupStatusChanged(
    string Status);
