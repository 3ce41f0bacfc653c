/*
 * Sends the simulator one colour per message type, each packed into an int as 0xRRGGBB.
 */
namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: the colour (0xRRGGBB) of each message type.
/// </summary>
public class MessageColorsDto
{
    /// <summary>
    /// For example, 0xFF8000 is red 255, green 128, blue 0.
    /// </summary>
    public int Server { get; set; }
    public int IncomingPrivate { get; set; }
    public int OutgoingPrivate { get; set; }
    public int IncomingRadioPrimary { get; set; }
    public int IncomingRadioSecondary { get; set; }
    public int OutgoingRadio { get; set; }
    public int Broadcast { get; set; }
    public int Wallop { get; set; }
    public int Info { get; set; }
    public int Notes { get; set; }
    public int Warning { get; set; }
    public int Error { get; set; }
}
