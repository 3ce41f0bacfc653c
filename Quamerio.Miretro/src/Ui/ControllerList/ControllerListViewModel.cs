/*
 * Keeps the controller list for the view, changed only on the UI thread. Position updates add an
 * entry or refresh its frequency, delete events remove it, and real names fill it in later. A
 * disconnect empties everything. The Groups table sets both the name and the order of the groups
 * shown.
 */
using System.Collections.ObjectModel;
using Quamerio.Miretro.Bootstrapping;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Ui.Formatting;

namespace Quamerio.Miretro.Ui.ControllerList;

/// <summary>
/// The controllers the network reports, grouped by the kind of station their callsign's suffix
/// names; a group shows only while it holds a controller. A new controller's real name is asked
/// for and shown once it arrives.
/// </summary>
public class ControllerListViewModel : ObservableViewModelBase, IDisposable
{
    /// <summary>
    /// Array order is display order. A GroupType missing from this table is never shown.
    /// </summary>
    private static readonly (GroupType Type, string Name)[] Groups =
    [
        (GroupType.Center, "Center"),
        (GroupType.ApproachDeparture, "Approach/Departure"),
        (GroupType.Tower, "Tower"),
        (GroupType.Ground, "Ground"),
        (GroupType.ClearanceDelivery, "Clearance Delivery"),
        (GroupType.Atis, "ATIS"),
        (GroupType.Ramp, "Ramp"),
        (GroupType.Observers, "Observers")
    ];

    /// <summary>
    /// Holds only groups that contain at least one controller, mirroring ControllerGroups.
    /// </summary>
    private readonly Dictionary<GroupType, ControllerGroupViewModel> _groups = new();
    private readonly List<IDisposable> _subscriptions;

    public ObservableCollection<ControllerGroupViewModel> ControllerGroups { get; } = [];

    public ControllerListViewModel()
    {
        var bus = EventBus.Instance;
        // Every bus event is marshalled to the UI thread because the collections are bound to the
        // view.
        _subscriptions =
        [
            bus.Subscribe<AtcPositionReceived>(e => UiThread.Run(() => OnAtcPositionReceived(e))),
            bus.Subscribe<DeleteAtcReceived>(e => UiThread.Run(() => Remove(e.From))),
            bus.Subscribe<RealNameReceived>(e => UiThread.Run(() => OnRealNameReceived(e))),
            bus.Subscribe<NetworkDisconnected>(_ => UiThread.Run(() =>
            {
                ControllerGroups.Clear();
                _groups.Clear();
            }))
        ];
    }

    public void Dispose() => _subscriptions.ForEach(s => s.Dispose());

    private void OnAtcPositionReceived(AtcPositionReceived e)
    {
        // A known callsign only has its frequency refreshed, with no second name request.
        var entry = Find(e.From);
        if (entry != null)
        {
            entry.Frequency = FrequencyFormatter.FormatFromNetwork(e.Frequency);
            entry.XplaneFrequency = FrequencyFormatter.FromNetwork(e.Frequency);
            return;
        }

        var groupType = GroupTypes.Of(e.From);
        var index = Array.FindIndex(Groups, g => g.Type == groupType);
        // A callsign whose group is not in the table is dropped.
        if (index < 0)
            return;

        var (type, name) = Groups[index];
        if (!_groups.TryGetValue(type, out var group))
        {
            group = new ControllerGroupViewModel(name, type);
            _groups[type] = group;
            // Groups keep the table's order whichever controller arrives first.
            var position = ControllerGroups.Count(g => Array.FindIndex(Groups, x => x.Name == g.Name) < index);
            ControllerGroups.Insert(position, group);
        }

        group.Controllers.Add(new ControllerListEntryViewModel(e.From, FrequencyFormatter.FormatFromNetwork(e.Frequency), string.Empty, e.From)
        {
            XplaneFrequency = FrequencyFormatter.FromNetwork(e.Frequency)
        });
        // Asks for the real name. The name stays empty until OnRealNameReceived fills it.
        EventBus.Instance.Publish(new RequestRealName(e.From));
    }

    private void OnRealNameReceived(RealNameReceived e)
    {
        var entry = Find(e.From);
        // Blank names are ignored, so a name already shown stays.
        if (entry == null || string.IsNullOrWhiteSpace(e.Name))
            return;
        entry.Name = e.Name;
        entry.ToolTip = e.Name;
    }

    private void Remove(string callsign)
    {
        // Iterates a copy because emptied groups are removed during the loop.
        foreach (var (type, group) in _groups.ToList())
        {
            var entry = group.Controllers.FirstOrDefault(c => c.Callsign == callsign);
            if (entry == null)
                continue;
            group.Controllers.Remove(entry);
            if (group.Controllers.Count == 0)
            {
                _groups.Remove(type);
                ControllerGroups.Remove(group);
            }
        }
    }

    private ControllerListEntryViewModel? Find(string callsign) =>
        _groups.Values.SelectMany(g => g.Controllers).FirstOrDefault(c => c.Callsign == callsign);
}
