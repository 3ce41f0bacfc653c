namespace Quamerio.Miretro.Events;

/// <summary>
/// The simulator entered or left replay mode.
/// </summary>
public record ReplayModeEnabledChanged(
    bool Enabled);
