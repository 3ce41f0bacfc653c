namespace Quamerio.Miretro.CommandProcessing;

public interface IDotCommandProcessor
{
    /// <summary>
    /// Runs a command line that starts with a dot. Context is the callsign of the private chat it
    /// was typed in, or null. A wrong command or argument throws with the message to show.
    /// </summary>
    Task Process(string commandLine, string? context);
}
