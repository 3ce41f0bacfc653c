namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: sets the transponder mode (a TransponderMode value).
/// </summary>
public class SetTransponderModeDto
{
    public int Mode { get; set; }
}
