/*
 * Caches the user aircraft's latest position data and sim data. Each is replaced whole by its
 * matching bus event, so readers get the newest report, or null until the first one arrives.
 */
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking.XplaneAdapter.Dto;

namespace Quamerio.Miretro.Networking.Aircraft;

/// <summary>
/// Keeps the user aircraft's latest state from the simulator link for the network to read.
/// </summary>
public class UserAircraftManager : IUserAircraftManager, IDisposable
{
    private readonly IDisposable _userAircraftDataSubscription;
    private readonly IDisposable _simDataSubscription;

    public UserAircraftManager()
    {
        // Each event simply overwrites the property; nothing merges fields or checks order.
        _userAircraftDataSubscription = EventBus.Instance.Subscribe<UserAircraftDataChanged>(e => AircraftData = e.Data);
        _simDataSubscription = EventBus.Instance.Subscribe<SimDataChanged>(e => SimData = e.Data);
    }

    public UserAircraftData? AircraftData { get; private set; }

    public SimDataDto? SimData { get; private set; }

    public void Dispose()
    {
        _userAircraftDataSubscription.Dispose();
        _simDataSubscription.Dispose();
    }
}
