namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: the microphone level, 0 to 1.
/// </summary>
public class VuLevelDto
{
    public float Level { get; set; }
}
