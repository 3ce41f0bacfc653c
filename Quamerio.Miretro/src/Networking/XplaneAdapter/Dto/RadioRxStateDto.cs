namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: whether the radio named in Station is receiving.
/// </summary>
public class RadioRxStateDto
{
    public bool Active { get; set; }
    public string Station { get; set; } = string.Empty;
}
