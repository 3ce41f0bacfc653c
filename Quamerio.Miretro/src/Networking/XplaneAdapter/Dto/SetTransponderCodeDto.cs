namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: sets the squawk code (octal digits as written, e.g. 2000).
/// </summary>
public class SetTransponderCodeDto
{
    public int Code { get; set; }
}
