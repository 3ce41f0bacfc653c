namespace Quamerio.Miretro.Events;

/// <summary>
/// Carries no data; the main window's session has started.
/// </summary>
public record ClientSessionStarted;
