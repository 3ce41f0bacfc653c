using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Ui.Formatting;
using Quamerio.Miretro.Ui.MessagesArea;

namespace Quamerio.Miretro.Networking;

/// <summary>
/// A frequency that no controller online works is a common traffic advisory frequency (CTAF),
/// where pilots announce their own position and intentions. While connected, when the user's
/// transmitting frequency changes to such a frequency, a line in the Messages tab says so.
/// </summary>
public class CtafHandler : ICtafHandler, IDisposable
{
    private readonly Dictionary<string, int> _controllerFrequencies = new();
    private readonly List<IDisposable> _subscriptions = new();
    private bool _connected;
    private int? _transmitting;

    public CtafHandler()
    {
        var bus = EventBus.Instance;
        _subscriptions.Add(bus.Subscribe<NetworkConnected>(e => _connected = !e.IsObserver && !e.IsTowerView));
        _subscriptions.Add(bus.Subscribe<NetworkDisconnected>(_ => OnNetworkDisconnected()));
        _subscriptions.Add(bus.Subscribe<AtcPositionReceived>(e => Update(c => c[e.From] = e.Frequency)));
        _subscriptions.Add(bus.Subscribe<DeleteAtcReceived>(e => Update(c => c.Remove(e.From))));
        _subscriptions.Add(bus.Subscribe<RadioStackStateChanged>(e => OnRadioStackChanged(
            e.RadioStack.Com1TxEnabled ? e.RadioStack.Com1Frequency : e.RadioStack.Com2TxEnabled ? e.RadioStack.Com2Frequency : null)));
    }

    private void Update(Action<Dictionary<string, int>> change)
    {
        lock (_controllerFrequencies)
            change(_controllerFrequencies);
    }

    private void OnNetworkDisconnected()
    {
        _connected = false;
        _transmitting = null;
        Update(c => c.Clear());
    }

    private void OnRadioStackChanged(int? transmittingHz)
    {
        if (transmittingHz == _transmitting)
            return;
        _transmitting = transmittingHz;
        if (!_connected || transmittingHz is not { } hz)
            return;

        bool staffed;
        lock (_controllerFrequencies)
            staffed = _controllerFrequencies.Values.Any(f => FrequencyFormatter.Normalize(FrequencyFormatter.FromNetwork(f)) == FrequencyFormatter.Normalize(hz));
        if (!staffed)
            EventBus.Instance.Notify($"No controller is online on {FrequencyFormatter.Format(hz)}: use it as CTAF and announce your position and intentions.", MessageType.Info, true);
    }

    public void Dispose()
    {
        foreach (var subscription in _subscriptions)
            subscription.Dispose();
    }
}
