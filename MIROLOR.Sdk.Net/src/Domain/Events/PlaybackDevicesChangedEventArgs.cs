using MIROLOR.Sdk.Net.Domain.Audio;

namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data for playback devices changed events.
/// </summary>
public sealed class PlaybackDevicesChangedEventArgs : MirolorClientEventArgs
{
    /// <summary>
    /// Gets the available playback devices.
    /// </summary>
    public required IReadOnlyList<AudioDeviceInfo> Devices { get; init; }
}
