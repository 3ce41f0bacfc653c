namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Client to simulator: the controllers nearby, grouped by their kind of station.
/// </summary>
public class NearbyAtcDto
{
    public List<AtcStation> Center { get; set; } = [];
    public List<AtcStation> ApproachDeparture { get; set; } = [];
    public List<AtcStation> Tower { get; set; } = [];
    public List<AtcStation> Ground { get; set; } = [];
    public List<AtcStation> ClearanceDelivery { get; set; } = [];
    public List<AtcStation> Atis { get; set; } = [];
    public List<AtcStation> Ramp { get; set; } = [];
    public List<AtcStation> Observers { get; set; } = [];

    /// <summary>
    /// One controller: Frequency as shown ("118.300"), XplaneFrequency in Hz.
    /// </summary>
    public struct AtcStation
    {
        public string Callsign { get; set; }
        public string Name { get; set; }
        public string Frequency { get; set; }
        public int XplaneFrequency { get; set; }
    }
}
