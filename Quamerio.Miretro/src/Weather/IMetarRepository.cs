namespace Quamerio.Miretro.Weather;

public interface IMetarRepository
{
    /// <summary>
    /// Yields the report text for one station identifier.
    /// </summary>
    Task<string> RequestMetar(string station);
}
