namespace MIROLOR.Sdk.Net.Domain.Radio;

/// <summary>
/// Represents a station transmission record with start and end times.
/// </summary>
public sealed class StationTransmitRecord(string callsign, DateTime startTime)
{
    /// <summary>
    /// EndTime stays null while the station transmits. Setting it ends the record, and
    /// IsTransmitting depends on it alone.
    /// </summary>
    private readonly DateTime _startTime = startTime;

    /// <summary>
    /// Gets the callsign of the station.
    /// </summary>
    public string Callsign { get; } = callsign;

    /// <summary>
    /// Gets or sets the end time of the transmission, or null if still transmitting.
    /// </summary>
    public DateTime? EndTime { get; set; }

    /// <summary>
    /// Gets a value indicating whether the station is currently transmitting.
    /// </summary>
    public bool IsTransmitting => !EndTime.HasValue;
}
