/*
 * Keeps the COM1 and COM2 panel in step with event-bus messages about the sim connection, radio
 * stack, network session and station transmissions. Every handler passes its work to UiThread.Run.
 * Sim and radio-stack changes reach UpdateRadioStates through the generated change hooks, while
 * the network handlers call it directly. UpdateRadioStates recomputes frequencies and all four
 * statuses, whereas the StationRxBegin and StationRxEnd handlers adjust per-COM callsign sets and
 * only the receiver statuses. The toggle commands switch a COM's playback device, push it to the
 * voice manager and persist it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking.Aircraft;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Ui.Formatting;
using Quamerio.Miretro.Voice;

namespace Quamerio.Miretro.Ui.RadioPanel;

/// <summary>
/// Displays COM1 and COM2 radio states with a read-only view of receiver and
/// transmitter activity, plus audio device controls. PTT is not controllable here.
/// </summary>
public partial class RadioPanelViewModel : ObservableViewModelBase, IDisposable
{
    private readonly IDisposable _simConnectionSubscription;
    private readonly IDisposable _radioStackSubscription;
    private readonly IDisposable _stationRxBeginSubscription;
    private readonly IDisposable _stationRxEndSubscription;
    private readonly IDisposable _networkConnectedHandler;
    private readonly IDisposable _networkDisconnectedHandler;
    private readonly IVoiceManager _voiceManager;
    private readonly IMiretroConfig _config;

    /// <summary>
    /// Callsigns currently heard on each COM, compared case-insensitively so "abc" and "ABC" count
    /// once. A non-empty set is what makes that receiver show Active.
    /// </summary>
    private readonly HashSet<string> _com1ActiveCallsigns = new(StringComparer.OrdinalIgnoreCase);
    private readonly HashSet<string> _com2ActiveCallsigns = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Frequencies seen by the previous UpdateRadioStates. They start null, so the first radio
    /// stack always counts as a change and clears the sets.
    /// </summary>
    private int? _lastCom1Frequency;
    private int? _lastCom2Frequency;
    /// <summary>
    /// Callsign of the network session, empty while disconnected. It keeps our own transmission
    /// from marking a transmitting COM's receiver busy.
    /// </summary>
    private string _localCallsign = string.Empty;

    [ObservableProperty]
    public partial string Com1FrequencyString { get; set; }

    [ObservableProperty]
    public partial string Com2FrequencyString { get; set; }

    [ObservableProperty]
    public partial RadioStatus Com1ReceiverStatus { get; set; }

    [ObservableProperty]
    public partial RadioStatus Com1TransmitterStatus { get; set; }

    [ObservableProperty]
    public partial RadioStatus Com2ReceiverStatus { get; set; }

    [ObservableProperty]
    public partial RadioStatus Com2TransmitterStatus { get; set; }

    [ObservableProperty]
    public partial AudioPlaybackDevice Com1AudioPlaybackDevice { get; set; }

    [ObservableProperty]
    public partial AudioPlaybackDevice Com2AudioPlaybackDevice { get; set; }

    [ObservableProperty]
    public partial bool IsSimConnected { get; set; }

    [ObservableProperty]
    public partial bool IsNetworkConnected { get; set; }

    [ObservableProperty]
    public partial RadioStackState? RadioStack { get; set; }

    public RadioPanelViewModel(IXplaneAdapter xplaneAdapter, IVoiceManager voiceManager, IMiretroConfig config)
    {
        _voiceManager = voiceManager;
        _config = config;

        // Initialize playback devices from saved config and apply to voice manager
        Com1AudioPlaybackDevice = config.Com1OnHeadset ? AudioPlaybackDevice.Headset : AudioPlaybackDevice.Speaker;
        Com2AudioPlaybackDevice = config.Com2OnHeadset ? AudioPlaybackDevice.Headset : AudioPlaybackDevice.Speaker;
        // The voice manager receives the saved routing here, so audio matches the icons before any
        // toggle.
        _voiceManager.SetComPlaybackDevice(1, config.Com1OnHeadset);
        _voiceManager.SetComPlaybackDevice(2, config.Com2OnHeadset);

        // Assigning IsSimConnected or RadioStack in these handlers fires the generated change
        // hooks at the end of the class, which rerun UpdateRadioStates.
        _simConnectionSubscription = EventBus.Instance.Subscribe<SimConnectionStateChanged>(e =>
        {
            UiThread.Run(() => IsSimConnected = e.Connected);
        });

        _radioStackSubscription = EventBus.Instance.Subscribe<RadioStackStateChanged>(e =>
        {
            UiThread.Run(() => RadioStack = e.RadioStack);
        });

        // IsNetworkConnected has no change hook, so both network handlers clear the previous
        // session's callsigns and call UpdateRadioStates themselves.
        _networkConnectedHandler = EventBus.Instance.Subscribe<NetworkConnected>(e =>
        {
            UiThread.Run(() =>
            {
                IsNetworkConnected = true;
                _localCallsign = e.Callsign;
                _com1ActiveCallsigns.Clear();
                _com2ActiveCallsigns.Clear();
                UpdateRadioStates();
            });
        });

        _networkDisconnectedHandler = EventBus.Instance.Subscribe<NetworkDisconnected>(_ =>
        {
            UiThread.Run(() =>
            {
                IsNetworkConnected = false;
                _localCallsign = string.Empty;
                _com1ActiveCallsigns.Clear();
                _com2ActiveCallsigns.Clear();
                // Statuses are first reset to Idle. With a radio stack present, UpdateRadioStates
                // then turns them Off because the network flag is false. With no stack it returns
                // early, and they stay Idle.
                Com1ReceiverStatus = RadioStatus.Idle;
                Com2ReceiverStatus = RadioStatus.Idle;
                Com1TransmitterStatus = RadioStatus.Idle;
                Com2TransmitterStatus = RadioStatus.Idle;
                UpdateRadioStates();
            });
        });

        _stationRxBeginSubscription = EventBus.Instance.Subscribe<StationRxBegin>(e =>
            UiThread.Run(() => OnStationRxBegin(e.Frequency, e.Callsign)));

        _stationRxEndSubscription = EventBus.Instance.Subscribe<StationRxEnd>(e =>
            UiThread.Run(() => OnStationRxEnd(e.Frequency, e.Callsign)));

        // Seeds state from the adapter. Each assignment that changes a value triggers
        // UpdateRadioStates through the change hooks.
        IsSimConnected = xplaneAdapter.IsXplaneConnected;
        RadioStack = xplaneAdapter.CurrentRadioStack;
    }

    /// <summary>
    /// Flips COM1 between speaker and headset, applies the choice to the voice manager and saves
    /// the config on every toggle. RelayCommand exposes this to the view as a generated command.
    /// </summary>
    [RelayCommand]
    private void ToggleCom1PlaybackDevice()
    {
        Com1AudioPlaybackDevice = Com1AudioPlaybackDevice == AudioPlaybackDevice.Speaker
            ? AudioPlaybackDevice.Headset
            : AudioPlaybackDevice.Speaker;

        var useHeadset = Com1AudioPlaybackDevice == AudioPlaybackDevice.Headset;
        _voiceManager.SetComPlaybackDevice(1, useHeadset);
        _config.Com1OnHeadset = useHeadset;
        _config.SaveConfig();
    }

    [RelayCommand]
    private void ToggleCom2PlaybackDevice()
    {
        Com2AudioPlaybackDevice = Com2AudioPlaybackDevice == AudioPlaybackDevice.Speaker
            ? AudioPlaybackDevice.Headset
            : AudioPlaybackDevice.Speaker;

        var useHeadset = Com2AudioPlaybackDevice == AudioPlaybackDevice.Headset;
        _voiceManager.SetComPlaybackDevice(2, useHeadset);
        _config.Com2OnHeadset = useHeadset;
        _config.SaveConfig();
    }

    private void UpdateRadioStates()
    {
        // Power counts as on when either the avionics bus is powered or the radio power override
        // is set. A null stack yields false.
        var avionicsOn = RadioStack is { AvionicsPowerOn: true }
            || RadioStack is { OverrideRadioPower: true };

        // Without a radio stack nothing is recomputed, so frequencies and statuses keep their
        // previous values.
        if (RadioStack is null)
        {
            return;
        }

        // A new frequency drops callsigns heard on the old one. Otherwise an unfinished reception
        // there would keep the receiver Active.
        if (RadioStack.Com1Frequency != _lastCom1Frequency)
        {
            _com1ActiveCallsigns.Clear();
            _lastCom1Frequency = RadioStack.Com1Frequency;
        }

        if (RadioStack.Com2Frequency != _lastCom2Frequency)
        {
            _com2ActiveCallsigns.Clear();
            _lastCom2Frequency = RadioStack.Com2Frequency;
        }

        // With no sim, no power or a disabled receiver the set is emptied, so later StationRxEnd
        // messages for those callsigns find nothing to remove.
        if (!IsSimConnected || !avionicsOn || RadioStack is null || !RadioStack.Com1RxEnabled)
        {
            _com1ActiveCallsigns.Clear();
        }

        if (!IsSimConnected || !avionicsOn || RadioStack is null || !RadioStack.Com2RxEnabled)
        {
            _com2ActiveCallsigns.Clear();
        }

        // The placeholder shows when the sim is disconnected or power is off. The network state
        // does not affect frequencies.
        Com1FrequencyString = IsSimConnected && avionicsOn ? FrequencyFormatter.Format(RadioStack!.Com1Frequency) : "---.---";
        Com2FrequencyString = IsSimConnected && avionicsOn ? FrequencyFormatter.Format(RadioStack!.Com2Frequency) : "---.---";

        // Transmitter shows Off unless sim, network, power and COM1 TX are all up. Otherwise it is
        // Active while PTT is pressed and Idle when released.
        Com1TransmitterStatus = IsSimConnected && IsNetworkConnected && avionicsOn && RadioStack is { Com1TxEnabled: true }
            ? RadioStack.PttPressed
                ? RadioStatus.Active
                : RadioStatus.Idle
            : RadioStatus.Off;

        // Receiver uses the same Off rule with RX in place of TX. While PTT is pressed on a
        // TX-enabled COM it shows Idle even with callsigns held. Example: RX and TX on, PTT down
        // and two callsigns held gives Idle. With PTT released it gives Active.
        Com1ReceiverStatus = IsSimConnected && IsNetworkConnected && avionicsOn && RadioStack is { Com1RxEnabled: true }
            ? RadioStack.PttPressed && RadioStack.Com1TxEnabled
                ? RadioStatus.Idle
                : _com1ActiveCallsigns.Count > 0
                    ? RadioStatus.Active
                    : RadioStatus.Idle
            : RadioStatus.Off;

        // COM2 mirrors the COM1 rules above.
        Com2TransmitterStatus = IsSimConnected && IsNetworkConnected && avionicsOn && RadioStack is { Com2TxEnabled: true }
            ? RadioStack.PttPressed
                ? RadioStatus.Active
                : RadioStatus.Idle
            : RadioStatus.Off;

        Com2ReceiverStatus = IsSimConnected && IsNetworkConnected && avionicsOn && RadioStack is { Com2RxEnabled: true }
            ? RadioStack.PttPressed && RadioStack.Com2TxEnabled
                ? RadioStatus.Idle
                : _com2ActiveCallsigns.Count > 0
                    ? RadioStatus.Active
                    : RadioStatus.Idle
            : RadioStatus.Off;
    }

    /// <summary>
    /// Adds the transmitting callsign to every enabled receiver tuned to the frequency, so one
    /// station can make both COMs Active. Nothing happens without a stack, sim or network, or with
    /// power off.
    /// </summary>
    private void OnStationRxBegin(uint frequency, string callsign)
    {
        if (RadioStack is null || !IsSimConnected || !IsNetworkConnected)
        {
            return;
        }

        if (!RadioStack.AvionicsPowerOn && !RadioStack.OverrideRadioPower)
        {
            return;
        }

        // The event frequency and each COM frequency both pass through
        // FrequencyFormatter.Normalize, so they are compared in the same form.
        var normalizedFrequency = FrequencyFormatter.Normalize((int)frequency);
        var isLocalCallsign = !string.IsNullOrWhiteSpace(_localCallsign)
                              && string.Equals(callsign, _localCallsign, StringComparison.OrdinalIgnoreCase);

        if (RadioStack.Com1RxEnabled
            && normalizedFrequency == FrequencyFormatter.Normalize(RadioStack.Com1Frequency))
        {
            // Our own callsign is skipped when this COM transmits, so hearing ourselves does not
            // light its receiver. With TX disabled it is added like any other station.
            if (!isLocalCallsign || !RadioStack.Com1TxEnabled)
            {
                _com1ActiveCallsigns.Add(callsign);
            }

            // While PTT is pressed on a TX-enabled COM the status is left alone, matching the Idle
            // rule in UpdateRadioStates, though the callsign is still recorded.
            if (!RadioStack.PttPressed || !RadioStack.Com1TxEnabled)
            {
                Com1ReceiverStatus = _com1ActiveCallsigns.Count > 0 ? RadioStatus.Active : RadioStatus.Idle;
            }
        }

        if (RadioStack.Com2RxEnabled
            && normalizedFrequency == FrequencyFormatter.Normalize(RadioStack.Com2Frequency))
        {
            if (!isLocalCallsign || !RadioStack.Com2TxEnabled)
            {
                _com2ActiveCallsigns.Add(callsign);
            }

            if (!RadioStack.PttPressed || !RadioStack.Com2TxEnabled)
            {
                Com2ReceiverStatus = _com2ActiveCallsigns.Count > 0 ? RadioStatus.Active : RadioStatus.Idle;
            }
        }
    }

    /// <summary>
    /// Removes the callsign from both sets without checking the frequency. A status is recomputed
    /// only for a set that actually held the callsign. The same guards as StationRxBegin apply
    /// first.
    /// </summary>
    private void OnStationRxEnd(uint frequency, string callsign)
    {
        if (RadioStack is null || !IsSimConnected || !IsNetworkConnected)
        {
            return;
        }

        if (!RadioStack.AvionicsPowerOn && !RadioStack.OverrideRadioPower)
        {
            return;
        }

        if (_com1ActiveCallsigns.Remove(callsign))
        {
            Com1ReceiverStatus = _com1ActiveCallsigns.Count > 0 ? RadioStatus.Active : RadioStatus.Idle;
        }

        if (_com2ActiveCallsigns.Remove(callsign))
        {
            Com2ReceiverStatus = _com2ActiveCallsigns.Count > 0 ? RadioStatus.Active : RadioStatus.Idle;
        }
    }

    /// <summary>
    /// These hooks come from the ObservableProperty generator and run after IsSimConnected or
    /// RadioStack is assigned a different value.
    /// </summary>
    partial void OnIsSimConnectedChanged(bool value) => UpdateRadioStates();
    partial void OnRadioStackChanged(RadioStackState? value) => UpdateRadioStates();

    /// <summary>
    /// Disposes all six event-bus subscriptions so the bus stops calling into this instance.
    /// </summary>
    public void Dispose()
    {
        _simConnectionSubscription?.Dispose();
        _radioStackSubscription?.Dispose();
        _stationRxBeginSubscription?.Dispose();
        _stationRxEndSubscription?.Dispose();
        _networkConnectedHandler?.Dispose();
        _networkDisconnectedHandler?.Dispose();
    }
}
