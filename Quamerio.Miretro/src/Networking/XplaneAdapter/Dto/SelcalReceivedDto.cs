namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: a SELCAL call for this aircraft.
/// </summary>
public class SelcalReceivedDto
{
    public bool Active { get; set; }
}
