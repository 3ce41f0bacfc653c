namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: switches receive on radio 1 or 2.
/// </summary>
public class SetRadioRxDto
{
    public int Radio { get; set; }
    public bool Enabled { get; set; }
}
