/*
 * Mutable per-output settings, with gain at unity (1.0) and receive playback enabled by default.
 */
namespace MIROLOR.Sdk.Net.Domain.Audio;
public sealed class PlaybackOutputConfiguration
{
    public PlaybackDeviceRoute PlaybackDeviceRoute { get; set; }
    public float Gain { get; set; } = 1.0f;
    public PlaybackChannel Channel { get; set; }
    public bool RxEnabled { get; set; } = true;
}
