namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: whether the radio named in Station plays on the headset.
/// </summary>
public class ComHeadsetStateDto
{
    public bool Enabled { get; set; }
    public string Station { get; set; } = string.Empty;
}
