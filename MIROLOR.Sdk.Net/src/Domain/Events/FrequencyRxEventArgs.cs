namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data for frequency receive events.
/// </summary>
public sealed class FrequencyRxEventArgs : EventArgs
{
    /// <summary>
    /// Gets the frequency in Hz.
    /// </summary>
    public uint Frequency { get; init; }

    /// <summary>
    /// Initializes a new instance of <see cref="FrequencyRxEventArgs"/>.
    /// </summary>
    /// <param name="frequency">The frequency in Hz.</param>
    public FrequencyRxEventArgs(uint frequency)
    {
        // Unsigned value in Hz; for example, 118.000 MHz is 118000000.
        Frequency = frequency;
    }
}
