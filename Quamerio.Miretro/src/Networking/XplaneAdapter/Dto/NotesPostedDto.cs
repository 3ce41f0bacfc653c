namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: a line for the simulator's notes.
/// </summary>
public class NotesPostedDto
{
    public string Note { get; set; } = string.Empty;
}
