namespace Quamerio.Miretro.Ui.RadioPanel;

/// <summary>
/// Where a COM radio is heard.
/// </summary>
public enum AudioPlaybackDevice
{
    Speaker,
    Headset
}
