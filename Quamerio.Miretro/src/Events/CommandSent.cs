namespace Quamerio.Miretro.Events;

/// <summary>
/// A command the user typed in the simulator, with its parameters.
/// </summary>
public record CommandSent(
    string Command,
    List<string> Parameters);
