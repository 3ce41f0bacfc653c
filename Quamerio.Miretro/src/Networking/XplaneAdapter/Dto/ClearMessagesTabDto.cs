namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: clears the simulator's copy of the named messages tab.
/// </summary>
public class ClearMessagesTabDto
{
    public string TabName { get; set; } = string.Empty;
}
