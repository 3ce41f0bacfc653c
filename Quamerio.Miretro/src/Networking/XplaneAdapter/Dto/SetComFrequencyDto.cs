namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: tunes radio 1 (COM1) or 2 (COM2) to Frequency in Hz.
/// </summary>
public class SetComFrequencyDto
{
    public int Radio { get; set; }
    public int Frequency { get; set; }
}
