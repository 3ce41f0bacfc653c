namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Simulator to client: whether the plugin found a usable CSL model set.
/// </summary>
public class ValidateCslDto
{
    public bool IsValid { get; set; }
}
