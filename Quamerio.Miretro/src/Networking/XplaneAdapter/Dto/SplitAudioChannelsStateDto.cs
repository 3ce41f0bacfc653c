namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: whether COM1 and COM2 play on separate ears.
/// </summary>
public class SplitAudioChannelsStateDto
{
    public bool Enabled { get; set; }
}
