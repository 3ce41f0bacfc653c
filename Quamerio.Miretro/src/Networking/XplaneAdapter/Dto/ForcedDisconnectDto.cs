namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: the network ended the session for the given reason.
/// </summary>
public class ForcedDisconnectDto
{
    public string Reason { get; set; } = string.Empty;
}
