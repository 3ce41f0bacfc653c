using Quamerio.Miretro.Networking.XplaneAdapter.Dto;

namespace Quamerio.Miretro.Networking.Aircraft;

public interface IUserAircraftManager
{
    /// <summary>
    /// Position and motion for the network's position reports; null until the simulator reports.
    /// </summary>
    UserAircraftData? AircraftData { get; }

    /// <summary>
    /// The last sim data, for the aircraft configuration (lights, gear, flaps, engines) and the
    /// transponder; null until the simulator reports.
    /// </summary>
    SimDataDto? SimData { get; }
}
