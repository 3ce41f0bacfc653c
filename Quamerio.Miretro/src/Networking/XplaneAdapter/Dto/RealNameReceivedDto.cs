namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: the real name of the station named in From.
/// </summary>
public class RealNameReceivedDto
{
    public string From { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
}
