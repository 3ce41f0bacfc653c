namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data for station receive events.
/// </summary>
public sealed class StationRxEventArgs : EventArgs
{
    /// <summary>
    /// Starts empty, but the constructor always replaces it with the caller's list.
    /// </summary>
    private readonly List<uint> _transceivers = [];

    /// <summary>
    /// Gets the frequency in Hz.
    /// </summary>
    public uint Frequency { get; init; }

    /// <summary>
    /// Gets the callsign of the transmitting station.
    /// </summary>
    public string Callsign { get; init; } = string.Empty;

    /// <summary>
    /// The caller's list is stored by reference, so later changes the caller makes to it show
    /// through here.
    /// </summary>
    public List<uint> Transceivers { init => _transceivers = value; }

    /// <summary>
    /// Initializes a new instance of <see cref="StationRxEventArgs"/>.
    /// </summary>
    /// <param name="frequency">The frequency in Hz.</param>
    /// <param name="callsign">The callsign of the transmitting station.</param>
    /// <param name="transceivers">The transceivers that are receiving the signal.</param>
    public StationRxEventArgs(uint frequency, string callsign, List<uint> transceivers)
    {
        Frequency = frequency;
        Callsign = callsign;
        Transceivers = transceivers;
    }
}
