namespace Quamerio.Miretro.Events;

/// <summary>
/// Carries no data; the message colours in the config were changed.
/// </summary>
public record MessageColorsChanged;
