using MIROLOR.Sdk.Net.Domain.Session;

namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data for voice session errors.
/// </summary>
public sealed class VoiceSessionErrorEventArgs : MirolorClientEventArgs
{
    /// <summary>
    /// Gets the error type.
    /// </summary>
    public VoiceSessionErrorType Error { get; init; }

    /// <summary>
    /// Initializes a new instance of <see cref="VoiceSessionErrorEventArgs"/>.
    /// </summary>
    /// <param name="error">The error type.</param>
    public VoiceSessionErrorEventArgs(VoiceSessionErrorType error)
    {
        // Error is init-only, so it cannot change after construction and initialization.
        Error = error;
    }
}
