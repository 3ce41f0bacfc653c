using MIROLOR.Sdk.Net.Domain.Session;

namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data for API session errors.
/// </summary>
public sealed class ApiSessionErrorEventArgs : MirolorClientEventArgs
{
    /// <summary>
    /// Details has only an init accessor, so its value is kept here. It is null when no details
    /// were given.
    /// </summary>
    private readonly string? _details;

    /// <summary>
    /// Gets the error type.
    /// </summary>
    public ApiSessionErrorType Error { get; init; }

    /// <summary>
    /// Sets optional error details.
    /// </summary>
    public string? Details { init => _details = value; }

    /// <summary>
    /// Initializes a new instance of <see cref="ApiSessionErrorEventArgs"/>.
    /// </summary>
    /// <param name="error">The error type.</param>
    /// <param name="details">Optional error details.</param>
    public ApiSessionErrorEventArgs(ApiSessionErrorType error, string? details = null)
    {
        // Both values can also be set by object initializer, which runs after this constructor and
        // overwrites them.
        Error = error;
        Details = details;
    }
}
