using MIROLOR.Sdk.Net.Domain.Audio;

namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data for audio backends changed events.
/// </summary>
public sealed class AudioBackendsChangedEventArgs : MirolorClientEventArgs
{
    /// <summary>
    /// Gets the available backends and their names.
    /// </summary>
    public required IReadOnlyDictionary<AudioBackend, string> Backends { get; init; }
}
