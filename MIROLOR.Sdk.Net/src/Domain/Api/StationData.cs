namespace MIROLOR.Sdk.Net.Domain.Api;

/// <summary>
/// Represents data used to update station registration.
/// </summary>
public sealed class StationData
{
    /// <summary>
    /// Frequency in Hz, such as 118000000.
    /// </summary>
    public uint Frequency { get; init; }

    /// <summary>
    /// Name of the station.
    /// </summary>
    public string Name { get; init; } = string.Empty;
}
