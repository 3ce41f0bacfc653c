using Quamerio.Miretro.Networking.XplaneAdapter.Dto;

namespace Quamerio.Miretro.Events;

/// <summary>
/// Each sim data report of the simulator, as it arrived.
/// </summary>
public record SimDataChanged(
    SimDataDto Data);
