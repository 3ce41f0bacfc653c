using MIROLOR.Sdk.Net.Domain.Audio;

namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data for PTT state changed events.
/// </summary>
public sealed class PttStateChangedEventArgs : MirolorClientEventArgs
{
    /// <summary>
    /// IsPressed is set once at construction and kept in this field.
    /// </summary>
    private readonly bool _isPressed;

    /// <summary>
    /// Gets a value indicating whether the PTT is pressed.
    /// </summary>
    public bool IsPressed { get => _isPressed; init => _isPressed = value; }

    /// <summary>
    /// Initializes a new instance of <see cref="PttStateChangedEventArgs"/>.
    /// </summary>
    /// <param name="isPressed">Whether the PTT is pressed.</param>
    public PttStateChangedEventArgs(bool isPressed)
    {
        IsPressed = isPressed;
    }
}
