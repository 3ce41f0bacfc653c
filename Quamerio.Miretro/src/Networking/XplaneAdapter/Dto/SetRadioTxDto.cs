namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: selects radio 1 or 2 for transmit.
/// </summary>
public class SetRadioTxDto
{
    public int Radio { get; set; }
    public bool Enabled { get; set; }
}
