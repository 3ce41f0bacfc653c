namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: presses IDENT.
/// </summary>
public class TransponderIdentDto
{
}
