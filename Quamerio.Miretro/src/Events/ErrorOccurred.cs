namespace Quamerio.Miretro.Events;

/// <summary>
/// An error logged by the app, for the messages tab.
/// </summary>
public record ErrorOccurred(
    string Error);
