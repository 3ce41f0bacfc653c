namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Simulator to client: asks for the ATIS of the controller named in Station.
/// </summary>
public class RequestControllerAtisDto
{
    public string Station { get; set; } = string.Empty;
}
