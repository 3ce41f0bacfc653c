namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Simulator to client: a command the user typed in the simulator, split into its name and parameters.
/// </summary>
public class CommandSentDto
{
    public string Command { get; set; } = string.Empty;
    public List<string> Parameters { get; set; } = [];
}
