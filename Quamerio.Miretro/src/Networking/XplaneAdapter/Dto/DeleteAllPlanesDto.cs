namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: removes every network aircraft.
/// </summary>
public class DeleteAllPlanesDto
{
}
