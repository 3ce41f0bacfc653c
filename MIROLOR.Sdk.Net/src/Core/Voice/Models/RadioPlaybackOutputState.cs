/*
 * Describes one playback destination for a radio: device route, channel, gain defaulting to 1.0,
 * and receive enabled by default.
 */
using MIROLOR.Sdk.Net.Domain.Audio;

namespace MIROLOR.Sdk.Net.Core.Voice.Models;

internal sealed class RadioPlaybackOutputState {
    public PlaybackDeviceRoute PlaybackDeviceRoute { get; set; }
    public PlaybackChannel Channel { get; set; }
    public float Gain { get; set; } = 1.0f;
    public bool RxEnabled { get; set; } = true;
}
