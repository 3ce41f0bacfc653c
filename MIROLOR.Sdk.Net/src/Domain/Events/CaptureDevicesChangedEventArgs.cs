using MIROLOR.Sdk.Net.Domain.Audio;

namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data for capture devices changed events.
/// </summary>
public sealed class CaptureDevicesChangedEventArgs : MirolorClientEventArgs
{
    /// <summary>
    /// Gets the available capture devices.
    /// </summary>
    public required IReadOnlyList<AudioDeviceInfo> Devices { get; init; }
}
