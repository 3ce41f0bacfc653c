/*
 * Connects a pilot voice client to the rest of the app: the simulator's radio stack, network
 * sessions, controller positions and the audio settings. The constructor subscribes to event-bus
 * messages and attaches handlers to the client, and Dispose detaches both sets. Each radio stack
 * change becomes a COM1 and a COM2 configuration (frequency, route, channel, gain, rx/tx), which
 * is rewritten onto the client. A tuned frequency may be redirected onto a station frequency
 * through alias resolution, and _effectiveFrequencies records where each COM is wired so that
 * receive events can be reported against the tuned value. A network disconnect clears all
 * per-session state and sets _radioStack to null, and most work stops until a new stack arrives.
 */
using Avalonia.Threading;
using MIROLOR.Sdk.Net;
using MIROLOR.Sdk.Net.Domain.Api;
using MIROLOR.Sdk.Net.Domain.Audio;
using MIROLOR.Sdk.Net.Domain.Events;
using MIROLOR.Sdk.Net.Domain.Session;
using Microsoft.Extensions.Logging;
using Serilog;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Networking.Aircraft;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Ui.Formatting;
using Quamerio.Miretro.Ui.MessagesArea;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Quamerio.Miretro.Voice;

/// <summary>
/// Creates and owns one voice client for its whole lifetime. The client is built in the constructor
/// and released in Dispose, which also disposes the seven bus subscription tokens held in the
/// fields below.
/// </summary>
public class VoiceManager : IVoiceManager, IDisposable
{
    /// <summary>
    /// Tokens returned by EventBus.Subscribe. They are kept only so that Dispose can release each
    /// subscription.
    /// </summary>
    private readonly IDisposable _networkConnectedHandler;
    private readonly IDisposable _networkDisconectedHandler;
    private readonly IDisposable _radioStackHandler;
    private readonly IDisposable _aircraftStateHandler;
    private readonly IDisposable _simConnectionHandler;
    private readonly IDisposable _atcPositionHandler;
    private readonly IDisposable _deleteAtcHandler;
    private readonly IMiretroConfig _miretroConfig;
    private readonly INetworkManager _networkManager;
    private readonly IXplaneAdapter _xplaneAdapter;

    private readonly MirolorClient? _mirolorClient;
    private readonly List<AudioBackendInfo> _audioBackends;
    private readonly List<AudioDeviceInfo> _captureDevices;
    private readonly List<AudioDeviceInfo> _playbackDevices;
    /// <summary>
    /// Maps each callsign to when it was last heard, the tuned frequency it was heard on and
    /// whether it is still transmitting. Keys ignore case, so "abc" and "ABC" share one entry. A
    /// concurrent dictionary lets GetRecentTransmissions enumerate it while the receive handlers
    /// write to it.
    /// </summary>
    private readonly ConcurrentDictionary<string, (DateTime LastSeenUtc, uint Frequency, bool IsTransmitting)> _recentTransmissions = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Holds normalized frequencies, compared by ResolveStationCallsign against a normalized tuned
    /// frequency to find the callsign shown for a COM.
    /// </summary>
    private readonly Dictionary<string, int> _controllerFrequencies = new(StringComparer.OrdinalIgnoreCase); // public atc freq
    /// <summary>
    /// Guards _controllerNetworkFrequencies and _stationAliases. The asynchronous alias loader
    /// replaces the alias list while event handlers read both collections through ResolveAlias.
    /// </summary>
    private readonly object _aliasLock = new();
    /// <summary>
    /// Makes each remove-and-re-add pass in ApplyRadioStackConfiguration run as a unit, so two
    /// passes cannot interleave their frequency changes.
    /// </summary>
    private readonly object _radioConfigLock = new();
    // Raw MIROLOR frequencies of controllers we currently see (live ATC positions).
    private readonly Dictionary<string, int> _controllerNetworkFrequencies = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Index 0 is COM1 and index 1 is COM2. TrackEffectiveFrequency sets the entries on every
    /// configuration pass, and a network disconnect resets them to zero.
    /// </summary>
    private readonly uint[] _effectiveFrequencies = new uint[2]; // MIROLOR frequency each com is currently wired onto
    /// <summary>
    /// Holds each COM's current alias match. It is used only to log when a COM enters or leaves
    /// aliasing.
    /// </summary>
    private readonly StationAliasResolver.AliasMatch?[] _activeAliases = new StationAliasResolver.AliasMatch[2];
    /// <summary>
    /// Holds the tuned frequencies each COM is currently receiving on. The simulator's receive
    /// indicator for that COM stays on while its list is non-empty.
    /// </summary>
    private readonly List<uint> _com1ActiveReceiveFrequencies = [];
    private readonly List<uint> _com2ActiveReceiveFrequencies = [];
    /// <summary>
    /// Replaced as a whole under _aliasLock each time the voice server connects. A failed load
    /// keeps the previous list.
    /// </summary>
    private IReadOnlyList<Station> _stationAliases = Array.Empty<Station>(); // loaded off-network from the MIROLOR API
    private string? _serverUrlOverride;
    /// <summary>
    /// Null until the first radio stack arrives and again after each network disconnect. Most
    /// methods return early while it is null.
    /// </summary>
    private RadioStackState? _radioStack = null;
    private bool _com1OnHeadset = false;
    private bool _com2OnHeadset = false;
    /// <summary>
    /// These live values feed BuildFrequencyConfigurations when no volume override is passed. The
    /// radio stack, SetComVolume and UpdateAudioSettings each overwrite them.
    /// </summary>
    private bool _liveSplitAudioChannels;
    private int _liveCom1Volume;
    private int _liveCom2Volume;
    public event EventHandler<AudioBackendsChangedEventArgs>? BackendsChanged;
    public event EventHandler<CaptureDevicesChangedEventArgs>? CaptureDevicesChanged;
    public event EventHandler<PlaybackDevicesChangedEventArgs>? PlaybackDevicesChanged;
    public event EventHandler<double>? VuLevelChanged;
    public event EventHandler<ComVolumeChangedEventArgs>? ComVolumeChanged;

    private bool _overrideRadioPower;
    public bool OverrideRadioPower { set => _overrideRadioPower = value; }

    public VoiceManager(
        IMiretroConfig miretroConfig, 
        INetworkManager networkManager, 
        IXplaneAdapter xplaneAdapter,
        ILoggerFactory loggerFactory,
        IAppConfigurationProvider appConfigurationProvider)
    {
        _audioBackends = new();
        _captureDevices = new();
        _playbackDevices = new();
        _miretroConfig = miretroConfig;
        _networkManager = networkManager;
        _xplaneAdapter = xplaneAdapter;
        // Set only when the runtime option is on. Otherwise the voice URL is chosen further down
        // from configuration.
        _serverUrlOverride = AppRuntimeOptions.UseDownstairsGeekServers ? "https://mirolor.ralvemex.com" : null;
        var ilp = loggerFactory;

        _networkConnectedHandler = EventBus.Instance.Subscribe<NetworkConnected>(HandleNetworkConnected);
        _networkDisconectedHandler = EventBus.Instance.Subscribe<NetworkDisconnected>(HandleNetworkDisconnected);
        _radioStackHandler = EventBus.Instance.Subscribe<RadioStackStateChanged>(HandleRadioStackStateChanged);
        _aircraftStateHandler = EventBus.Instance.Subscribe<UserAircraftDataChanged>(HandleUserAircraftDataChanged);
        _simConnectionHandler = EventBus.Instance.Subscribe<SimConnectionStateChanged>(HandleSimConnectionStateChanged);
        _atcPositionHandler = EventBus.Instance.Subscribe<AtcPositionReceived>(HandleAtcPositionReceived);
        _deleteAtcHandler = EventBus.Instance.Subscribe<DeleteAtcReceived>(HandleDeleteAtcReceived);

        // Builds the identifying string as "<product> <informational version>". A missing
        // attribute leaves its part empty rather than failing.
        var productName = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyProductAttribute>()?.Product;
        var version = Assembly.GetExecutingAssembly().GetCustomAttribute<AssemblyInformationalVersionAttribute>();
        var appIdentifyingString = $"{productName} {version?.InformationalVersion}";

        // The URL is picked in this order: the runtime override, then the configured VoiceUrl,
        // then the fixed default.
        var mirolorClient = new MirolorClient(appIdentifyingString, ClientType.Pilot, _serverUrlOverride ?? appConfigurationProvider.VoiceUrl ?? "https://voice1.quamerio.net", ilp);

        _mirolorClient = mirolorClient;
        _mirolorClient.BackendsChanged += OnBackendsChanged;
        _mirolorClient.CaptureDevicesChanged += OnCaptureDevicesChanged;
        _mirolorClient.PlaybackDevicesChanged += OnPlaybackDevicesChanged;
        _mirolorClient.VuLevelChanged += OnVuLevelChanged;
        _mirolorClient.FrequencyRxBegin += OnFrequencyRxBegin;
        _mirolorClient.FrequencyRxEnd += OnFrequencyRxEnd;
        _mirolorClient.StationRxBegin += OnStationRxBegin;
        _mirolorClient.StationRxEnd += OnStationRxEnd;
        _mirolorClient.ApiServerError += OnApiSessionError;
        _mirolorClient.VoiceServerConnected += OnVoiceServerConnected;
        _mirolorClient.VoiceServerDisconnected += OnVoiceServerDisconnected;
        _mirolorClient.VoiceSessionError += OnVoiceSessionError;
        // The client takes "enable", so the stored DisableAudioEffects flag is inverted here.
        _mirolorClient.SetEnableRadioEffects(!_miretroConfig.DisableAudioEffects);
        _mirolorClient.SetEnableHfSquelch(_miretroConfig.HfSquelchEnabled);
        _mirolorClient.SetEnableIncomingAgc(_miretroConfig.IncomingAgcEnabled);
        _mirolorClient.SetSplitAudioChannels(_miretroConfig.SplitAudioChannels);
        // The backend list arrives through the BackendsChanged event. OnBackendsChanged then
        // selects the configured backend, or a fallback.
        _mirolorClient.EnumerateAudioBackends();

        // Seeds the live split and volume values from configuration, so a configuration pass has
        // volumes before any radio stack has reported its own.
        SetMicrophoneGain(_miretroConfig.MicrophoneGain);
        _liveSplitAudioChannels = _miretroConfig.SplitAudioChannels;
        _liveCom1Volume = _miretroConfig.Com1Volume;
        _liveCom2Volume = _miretroConfig.Com2Volume;
    }

    public void Dispose()
    {
        // The client handlers are detached before the client itself is disposed. After that, the
        // bus subscriptions are released.
        if (_mirolorClient != null)
        {
            _mirolorClient.BackendsChanged -= OnBackendsChanged;
            _mirolorClient.CaptureDevicesChanged -= OnCaptureDevicesChanged;
            _mirolorClient.PlaybackDevicesChanged -= OnPlaybackDevicesChanged;
            _mirolorClient.VuLevelChanged -= OnVuLevelChanged;
            _mirolorClient.FrequencyRxBegin -= OnFrequencyRxBegin;
            _mirolorClient.FrequencyRxEnd -= OnFrequencyRxEnd;
            _mirolorClient.StationRxBegin -= OnStationRxBegin;
            _mirolorClient.StationRxEnd -= OnStationRxEnd;
            _mirolorClient.ApiServerError -= OnApiSessionError;
            _mirolorClient.VoiceServerConnected -= OnVoiceServerConnected;
            _mirolorClient.VoiceServerDisconnected -= OnVoiceServerDisconnected;
            _mirolorClient.VoiceSessionError -= OnVoiceSessionError;
            _mirolorClient.Dispose();
        }

        _networkConnectedHandler.Dispose();
        _networkDisconectedHandler.Dispose();
        _radioStackHandler.Dispose();
        _aircraftStateHandler.Dispose();
        _simConnectionHandler.Dispose();
        _atcPositionHandler.Dispose();
        _deleteAtcHandler.Dispose();
    }


    public void SetPtt(bool pressed)
    {
        _mirolorClient?.SetPtt(pressed);
    }

    /// <summary>
    /// Converts a decibel value to a linear factor. For example, 0 dB gives 1.0, 6 dB gives 10^0.3
    /// ≈ 1.995 and -20 dB gives 0.1. Nothing happens while there is no client.
    /// </summary>
    public void SetMicrophoneGain(int gainDb)
    {
        if (_mirolorClient == null)
        {
            return;
        }

        // Convert dB to linear scale: gain = 10^(dB/20)
        var linearGain = (float)Math.Pow(10.0, gainDb / 20.0);
        _mirolorClient.SetInputGain(linearGain);
    }

    public void SetEnableRadioEffects(bool enable)
    {
        _mirolorClient?.SetEnableRadioEffects(enable);
    }

    public void SetEnableHfSquelch(bool enable)
    {
        _mirolorClient?.SetEnableHfSquelch(enable);
    }

    public void SetEnableIncomingAgc(bool enable)
    {
        _mirolorClient?.SetEnableIncomingAgc(enable);
    }

    /// <summary>
    /// Does nothing when the value is unchanged. Otherwise it updates the client and the simulator,
    /// then rewrites both COMs using the volumes stored in configuration rather than the live ones.
    /// </summary>
    public void SetSplitAudioChannels(bool enable)
    {
        if (_liveSplitAudioChannels == enable)
        {
            return;
        }

        _liveSplitAudioChannels = enable;
        _mirolorClient?.SetSplitAudioChannels(enable);
        // The simulator flag is pushed before the null checks below, so it follows the setting
        // even when there is no radio stack yet.
        SyncSplitAudioChannelsState();

        if (_mirolorClient == null || _radioStack == null)
        {
            return;
        }

        ApplyRadioStackConfiguration((_miretroConfig.Com1Volume, _miretroConfig.Com2Volume));
    }

    /// <summary>
    /// Changes only the gain on an existing radio, without rebuilding its frequency setup. Any
    /// comNumber other than 1 is treated as COM2. For example, 50% gives 0.5^0.8 ≈ 0.574 through
    /// VolumePercentToGain.
    /// </summary>
    public void SetComVolume(int comNumber, int volumePercent)
    {
        if (_mirolorClient == null || _radioStack == null)
        {
            return;
        }

        // The live volume is kept so that later rebuilds without overrides reuse this value
        // instead of falling back to configuration.
        if (comNumber == 1)
            _liveCom1Volume = volumePercent;
        else
            _liveCom2Volume = volumePercent;

        var gain = VolumePercentToGain(volumePercent);
        _mirolorClient.SetRadioGain(comNumber == 1 ? "COM1" : "COM2", gain);
    }

    public void EnumerateAudioBackends()
    {
        _mirolorClient?.EnumerateAudioBackends();
    }

    public void SetAudioBackend(AudioBackendInfo backend)
    {
        _mirolorClient?.SetAudioBackend(backend.Id);
    }

    public void SetSpeakerDevice(AudioDeviceInfo device)
    {
        _mirolorClient?.SetSpeakerDevice(device.Id);
    }

    public void SetHeadsetDevice(AudioDeviceInfo device)
    {
        _mirolorClient?.SetHeadsetDevice(device.Id);
    }

    public void SetCaptureDevice(AudioDeviceInfo device)
    {
        _mirolorClient?.SetCaptureDevice(device.Id);
    }

    /// <summary>
    /// Reloads every audio setting from configuration. This overwrites live volumes and the split
    /// flag, including values the radio stack or SetComVolume set earlier.
    /// </summary>
    public void UpdateAudioSettings()
    {
        if (_mirolorClient == null)
        {
            return;
        }

        _mirolorClient.SetEnableRadioEffects(!_miretroConfig.DisableAudioEffects);
        _mirolorClient.SetEnableHfSquelch(_miretroConfig.HfSquelchEnabled);
        _mirolorClient.SetEnableIncomingAgc(_miretroConfig.IncomingAgcEnabled);
        _liveSplitAudioChannels = _miretroConfig.SplitAudioChannels;
        _liveCom1Volume = _miretroConfig.Com1Volume;
        _liveCom2Volume = _miretroConfig.Com2Volume;
        _mirolorClient.SetSplitAudioChannels(_miretroConfig.SplitAudioChannels);
        SyncSplitAudioChannelsState();

        // Reapply radio stack config with new volumes
        if (_radioStack != null)
        {
            // A full rewrite is needed here because the split flag changes the channel of each
            // COM's playback output, not just its gain.
            ApplyRadioStackConfiguration((_miretroConfig.Com1Volume, _miretroConfig.Com2Volume));
        }

        SetMicrophoneGain(_miretroConfig.MicrophoneGain);
    }

    /// <summary>
    /// Any comNumber other than 1 sets the COM2 flag. Moving a COM between speaker and headset
    /// needs a full rewrite, because the route is part of each COM's configuration.
    /// </summary>
    public void SetComPlaybackDevice(int comNumber, bool onHeadset)
    {
        if (comNumber == 1)
        {
            _com1OnHeadset = onHeadset;
        }
        else
        {
            // COM2
            _com2OnHeadset = onHeadset;
        }

        // The headset flags go to the simulator even before a radio stack exists. The MIROLOR wiring
        // follows only once one does.
        SyncComHeadsetStates();

        if (_mirolorClient == null || _radioStack == null)
        {
            return;
        }

        ApplyRadioStackConfiguration((_miretroConfig.Com1Volume, _miretroConfig.Com2Volume));
    }

    /// <summary>
    /// Compares the new stack with the previous one to decide how much to redo. A change in
    /// frequency, rx or tx (or the first stack) rewrites both COMs. A volume-only change updates
    /// playback outputs without removing and re-adding frequencies. PTT and the volume events are
    /// forwarded only when their values change.
    /// </summary>
    private void HandleRadioStackStateChanged(RadioStackStateChanged e)
    {
        if (_mirolorClient == null)
        {
            return;
        }

        // The previous stack is kept before the field is replaced, because every comparison below
        // checks old values against new ones.
        var lastState = _radioStack;
        _radioStack = e.RadioStack;
        // Runs on every stack update, before the change checks, so a change in avionics power or
        // rx eligibility updates the simulator's callsigns and indicators even when no frequency
        // changed.
        SyncStationCallsignEligibility();

        if (lastState == null ||
            lastState.Com1Frequency != _radioStack.Com1Frequency ||
            lastState.Com2Frequency != _radioStack.Com2Frequency ||
            lastState.Com1RxEnabled != _radioStack.Com1RxEnabled ||
            lastState.Com2RxEnabled != _radioStack.Com2RxEnabled ||
            lastState.Com1TxEnabled != _radioStack.Com1TxEnabled ||
            lastState.Com2TxEnabled != _radioStack.Com2TxEnabled)
        {
            // Station callsigns depend only on the tuned frequencies, so rx and tx toggles skip
            // this refresh.
            if (lastState == null ||
                lastState.Com1Frequency != _radioStack.Com1Frequency ||
                lastState.Com2Frequency != _radioStack.Com2Frequency)
            {
                RefreshPublishedStationCallsigns();
            }

            // The stack's volumes become the live volumes and are also passed as overrides. Later
            // rebuilds without overrides then keep these values.
            _liveCom1Volume = (int)_radioStack.Com1Volume;
            _liveCom2Volume = (int)_radioStack.Com2Volume;

            ApplyRadioStackConfiguration(((int)_radioStack.Com1Volume, (int)_radioStack.Com2Volume));
        }
        else if (lastState.Com1Volume != _radioStack.Com1Volume || lastState.Com2Volume != _radioStack.Com2Volume)
        {
            _liveCom1Volume = (int)_radioStack.Com1Volume;
            _liveCom2Volume = (int)_radioStack.Com2Volume;

            ApplyPlaybackOutputsOnly(((int)_radioStack.Com1Volume, (int)_radioStack.Com2Volume));
        }

        if (lastState == null || lastState.PttPressed != _radioStack.PttPressed)
        {
            LogPttChange(_radioStack);
            _mirolorClient.SetPtt((bool)_radioStack.PttPressed);
        }

        if (lastState == null || lastState.Com1Volume != _radioStack.Com1Volume)
        {
            ComVolumeChanged?.Invoke(this, new ComVolumeChangedEventArgs { ComNumber = 1, VolumePercent = (int)_radioStack.Com1Volume });
        }

        if (lastState == null || lastState.Com2Volume != _radioStack.Com2Volume)
        {
            ComVolumeChanged?.Invoke(this, new ComVolumeChangedEventArgs { ComNumber = 2, VolumePercent = (int)_radioStack.Com2Volume });
        }
    }

    /// <summary>
    /// Writes a single log line at each PTT change. Radio power is reported as on when either the
    /// avionics power or the override flag is true.
    /// </summary>
    private void LogPttChange(RadioStackState radioStack)
    {
        Log.Information(
            "PTT {State}: COM1={Com1} Tx={Com1Tx} Rx={Com1Rx} | COM2={Com2} Tx={Com2Tx} Rx={Com2Rx} | AvionicsPower={Power} VoiceConnected={VoiceConnected}",
            radioStack.PttPressed == true ? "pressed" : "released",
            FrequencyFormatter.DescribeForLog((uint)radioStack.Com1Frequency),
            radioStack.Com1TxEnabled,
            radioStack.Com1RxEnabled,
            FrequencyFormatter.DescribeForLog((uint)radioStack.Com2Frequency),
            radioStack.Com2TxEnabled,
            radioStack.Com2RxEnabled,
            radioStack.AvionicsPowerOn == true || radioStack.OverrideRadioPower == true,
            _mirolorClient?.IsVoiceConnected);
    }

    /// <summary>
    /// Positions are sent only while a radio stack exists, which means only between a network
    /// connect that received a stack and the next disconnect.
    /// </summary>
    private void HandleUserAircraftDataChanged(UserAircraftDataChanged e)
    {
        if (_mirolorClient == null || _radioStack == null)
        {
            return;
        }

        _mirolorClient.SetClientPosition(e.Data.Latitude, e.Data.Longitude, e.Data.AltitudeAglM, e.Data.AltitudeMslM);
    }

    /// <summary>
    /// The simulator adapter accepts these flags only while connected. They are pushed again on
    /// each new connection so the simulator matches the current settings.
    /// </summary>
    private void HandleSimConnectionStateChanged(SimConnectionStateChanged simConnectionState)
    {
        if (!simConnectionState.Connected)
        {
            return;
        }

        SyncSplitAudioChannelsState();
        SyncComHeadsetStates();
    }

    /// <summary>
    /// Records the controller twice. The normalized value is used for matching callsigns, and the
    /// raw network value is passed to alias resolution. A repeated position for the same callsign
    /// overwrites both entries.
    /// </summary>
    private void HandleAtcPositionReceived(AtcPositionReceived atcPosition)
    {
        _controllerFrequencies[atcPosition.From] = FrequencyFormatter.Normalize(FrequencyFormatter.FromNetwork(atcPosition.Frequency));
        lock (_aliasLock)
        {
            _controllerNetworkFrequencies[atcPosition.From] = atcPosition.Frequency;
        }
        RefreshPublishedStationCallsigns();
        RefreshAliasedFrequencies(); // a controller may have just appeared for one of our aliased stations
    }

    /// <summary>
    /// Each refresh runs only if its map actually held the callsign, so a delete for an unknown
    /// controller changes nothing.
    /// </summary>
    private void HandleDeleteAtcReceived(DeleteAtcReceived deleteAtc)
    {
        bool hadStationFrequency;
        lock (_aliasLock)
        {
            hadStationFrequency = _controllerNetworkFrequencies.Remove(deleteAtc.From);
        }
        var removed = _controllerFrequencies.Remove(deleteAtc.From);

        if (removed)
        {
            RefreshPublishedStationCallsigns();
        }
        if (hadStationFrequency)
        {
            RefreshAliasedFrequencies(); // the controller an alias depended on may have just gone away
        }
    }

    private void OnVoiceSessionError(object? sender, VoiceSessionErrorEventArgs e)
    {
        EventBus.Instance.Notify($"Voice server error: { e.Error }", MessageType.Error, true);
    }

    private void OnVoiceServerDisconnected(object? sender, VoiceServerDisconnectedEventArgs e)
    {
        EventBus.Instance.Notify("Disconnected from voice server.", MessageType.Info, true);
    }

    private void OnVoiceServerConnected(object? sender, VoiceServerConnectedEventArgs e)
    {
        EventBus.Instance.Notify("Connected to voice server.", MessageType.Info, true);
        // Rewires the current stack after connecting, then starts the alias load without awaiting
        // it. When the aliases arrive, the loader calls RefreshAliasedFrequencies itself.
        ReapplyRadioStack(); // re-apply (may have changed in connection) radio config
        _ = LoadStationAliasesAsync();
    }

    /// <summary>
    /// The task is discarded by its caller, so every exception is caught and logged here. A null
    /// result leaves the existing alias list in place.
    /// </summary>
    private async Task LoadStationAliasesAsync()
    {
        try
        {
            if (_mirolorClient == null) return;
            var stations = await _mirolorClient.GetStationAliasesAsync();
            if (stations == null)
            {
                Log.Warning("Could not retrieve station aliases; aliased (HF) stations will not be tuned");
                return;
            }

            lock (_aliasLock)
            {
                _stationAliases = stations;
            }
            // The second count includes only aliases with a positive Frequency and a
            // FrequencyAlias that is present and non-zero.
            Log.Information("Loaded {Count} station aliases ({WithFrequency} with a station frequency)",
                stations.Count, stations.Count(a => a.Frequency > 0 && a.FrequencyAlias.HasValue && a.FrequencyAlias.Value != 0));
            RefreshAliasedFrequencies(); // tune in any aliased stations for the frequencies we're already wired up on
        }
        catch (Exception e)
        {
            Log.Error(e, "Error loading station aliases");
        }
    }

    private uint ToTunedFrequency(uint mirolorFrequency)
    {
        // Copied to a local so that the null check and both return paths below use the same stack
        // instance.
        var radioStack = _radioStack;
        if (radioStack == null)
            return mirolorFrequency;

        // Maps an MIROLOR frequency back to the frequency the pilot tuned, so an aliased station
        // frequency is reported as the tuned one. If both coms are wired onto the same MIROLOR
        // frequency, COM1 wins. A frequency that matches neither com, or any frequency when there
        // is no radio stack, is returned unchanged.
        if (mirolorFrequency == _effectiveFrequencies[0])
            return (uint)radioStack.Com1Frequency;
        if (mirolorFrequency == _effectiveFrequencies[1])
            return (uint)radioStack.Com2Frequency;
        return mirolorFrequency;
    }

    /// <summary>
    /// Returns null when the tuned frequency has no alias match. The lock keeps the controller map
    /// and alias list stable during resolution.
    /// </summary>
    private StationAliasResolver.AliasMatch? ResolveAlias(uint tunedFrequency)
    {
        lock (_aliasLock)
        {
            return StationAliasResolver.Resolve(tunedFrequency, _controllerNetworkFrequencies, _stationAliases);
        }
    }

    /// <summary>
    /// Re-evaluates whether the tuned frequencies are (still) aliased to stations, and re-wires them onto
    /// their station frequency if they are (or back onto the tuned frequency if not). Safe to call repeatedly.
    /// </summary>
    private void RefreshAliasedFrequencies()
    {
        var radioStack = _radioStack;
        if (_mirolorClient == null || radioStack == null)
            return;
        var wiredFrequencyChanged = false;

        // Position i in this array matches _effectiveFrequencies[i], so index 0 is COM1 and index
        // 1 is COM2.
        var tunedFrequencies = new uint[] { (uint)radioStack.Com1Frequency, (uint)radioStack.Com2Frequency };
        for (var i = 0; i < tunedFrequencies.Length; i++)
        {
            // Only needed to notice that this changes which MIROLOR frequency a com is wired onto — the
            // re-wire itself happens in ApplyRadioStackConfiguration below.
            if ((ResolveAlias(tunedFrequencies[i])?.StationFrequencyHz ?? tunedFrequencies[i]) != _effectiveFrequencies[i])
            {
                wiredFrequencyChanged = true;
                // The com's audio is about to move to a different MIROLOR frequency, so its receive
                // indicator is cleared first. The end event for the old frequency may never
                // arrive.
                UpdateRadioRxState(tunedFrequencies[i], false);
            }
        }

        if (wiredFrequencyChanged)
        {
            // No overrides are passed, so the live volumes are reused rather than the configured
            // ones.
            ApplyRadioStackConfiguration();
        }
    }

    /// <summary>
    /// Maps known API errors to user messages. Any other error type maps to an empty string and
    /// produces no notification.
    /// </summary>
    private void OnApiSessionError(object? sender, ApiSessionErrorEventArgs e)
    {
        var errorString = e.Error switch
        {
            ApiSessionErrorType.AuthTokenExpiryTimeInPast => "Voice server auth token expiry time is in the past. Please make sure your system clock is synchronized.",
            ApiSessionErrorType.BadPassword or
                ApiSessionErrorType.RejectedCredentials or
                ApiSessionErrorType.InvalidAuthToken => "Error connecting to voice server. Please check your QUAMERIO credentials and try again.",
            ApiSessionErrorType.ConnectionError => "Error initiating voice server connection.",
            _ => ""
        };
        if (!string.IsNullOrEmpty(errorString))
        {
            EventBus.Instance.Notify(errorString, MessageType.Error, true);
        }
    }

    /// <summary>
    /// ToTunedFrequency reads _effectiveFrequencies, so an event that arrives after a rewire is
    /// mapped using the new wiring.
    /// </summary>
    private void OnFrequencyRxEnd(object? _, FrequencyRxEventArgs e)
    {
        var frequency = ToTunedFrequency(e.Frequency);
        UpdateRadioRxState(frequency, false);
        EventBus.Instance.Publish(new FrequencyRxEnd(frequency));
    }

    private void OnFrequencyRxBegin(object? _, FrequencyRxEventArgs e)
    {
        var frequency = ToTunedFrequency(e.Frequency);
        UpdateRadioRxState(frequency, true);
        EventBus.Instance.Publish(new FrequencyRxBegin(frequency));
    }

    /// <summary>
    /// Each begin overwrites the callsign's entry with the current time and marks it transmitting.
    /// Entries are removed only when the network disconnects.
    /// </summary>
    private void OnStationRxBegin(object? _, StationRxEventArgs e)
    {
        var frequency = ToTunedFrequency(e.Frequency);

        _recentTransmissions[e.Callsign] = (DateTime.UtcNow, frequency, true);
        EventBus.Instance.Publish(new StationRxBegin(frequency, e.Callsign));
    }

    /// <summary>
    /// Keeps the entry but marks it as not transmitting. Its timestamp now starts the 60-second
    /// window that GetRecentTransmissions applies.
    /// </summary>
    private void OnStationRxEnd(object? _, StationRxEventArgs e)
    {
        var frequency = ToTunedFrequency(e.Frequency);

        _recentTransmissions[e.Callsign] = (DateTime.UtcNow, frequency, false);
        EventBus.Instance.Publish(new StationRxEnd(frequency, e.Callsign));
    }

    /// <summary>
    /// If both COMs are tuned to the same frequency, both lists are updated. A COM that is not
    /// eligible for display is skipped.
    /// </summary>
    private void UpdateRadioRxState(uint frequency, bool isActive)
    {
        if (_radioStack == null)
        {
            return;
        }

        if (ShouldPublishStationCallsignForCom(1) && (int)frequency == _radioStack.Com1Frequency)
        {
            UpdateRadioRxStateForCom(1, _com1ActiveReceiveFrequencies, frequency, isActive);
        }

        if (ShouldPublishStationCallsignForCom(2) && (int)frequency == _radioStack.Com2Frequency)
        {
            UpdateRadioRxStateForCom(2, _com2ActiveReceiveFrequencies, frequency, isActive);
        }
    }

    /// <summary>
    /// RemoveAll runs before the Add, so each frequency appears at most once. For example, begin,
    /// begin, end on one frequency leaves the list empty and turns the indicator off.
    /// </summary>
    private void UpdateRadioRxStateForCom(int comNumber, List<uint> activeFrequencies, uint frequency, bool isActive)
    {
        activeFrequencies.RemoveAll(existing => existing == frequency);

        if (isActive)
        {
            activeFrequencies.Add(frequency);
        }

        _xplaneAdapter.UpdateRadioRxState(comNumber, activeFrequencies.Count > 0);
    }

    private void ClearActiveStationCallsigns()
    {
        _xplaneAdapter.UpdateStationCallsign(1, string.Empty);
        _xplaneAdapter.UpdateStationCallsign(2, string.Empty);
    }

    /// <summary>
    /// Clears both the tracked lists and the simulator indicators, so no stale receive state
    /// survives a disconnect.
    /// </summary>
    private void ClearActiveRadioRxStates()
    {
        _com1ActiveReceiveFrequencies.Clear();
        _com2ActiveReceiveFrequencies.Clear();
        _xplaneAdapter.UpdateRadioRxState(1, false);
        _xplaneAdapter.UpdateRadioRxState(2, false);
    }

    /// <summary>
    /// For each COM, an ineligible one has its callsign, receive list and indicator cleared. An
    /// eligible one has the callsign for its current frequency published.
    /// </summary>
    private void SyncStationCallsignEligibility()
    {
        if (!ShouldPublishStationCallsignForCom(1))
        {
            _xplaneAdapter.UpdateStationCallsign(1, string.Empty);
            _com1ActiveReceiveFrequencies.Clear();
            _xplaneAdapter.UpdateRadioRxState(1, false);
        }
        else
        {
            PublishStationCallsignForCom(1, _radioStack?.Com1Frequency ?? 0);
        }

        if (!ShouldPublishStationCallsignForCom(2))
        {
            _xplaneAdapter.UpdateStationCallsign(2, string.Empty);
            _com2ActiveReceiveFrequencies.Clear();
            _xplaneAdapter.UpdateRadioRxState(2, false);
        }
        else
        {
            PublishStationCallsignForCom(2, _radioStack?.Com2Frequency ?? 0);
        }
    }

    /// <summary>
    /// A COM is eligible only if a stack exists, the simulator is connected, power is on (avionics
    /// or override) and that COM's rx is enabled. A null flag counts as false.
    /// </summary>
    private bool ShouldPublishStationCallsignForCom(int comNumber)
    {
        if (_radioStack == null || !_xplaneAdapter.IsXplaneConnected)
        {
            return false;
        }

        var avionicsPowerOn = _radioStack.AvionicsPowerOn == true || _radioStack.OverrideRadioPower == true;
        if (!avionicsPowerOn)
        {
            return false;
        }

        return comNumber == 1
            ? _radioStack.Com1RxEnabled == true
            : _radioStack.Com2RxEnabled == true;
    }

    private void SyncSplitAudioChannelsState()
    {
        if (!_xplaneAdapter.IsXplaneConnected)
        {
            return;
        }

        _xplaneAdapter.UpdateSplitAudioChannelsState(_liveSplitAudioChannels);
    }

    private void SyncComHeadsetStates()
    {
        if (!_xplaneAdapter.IsXplaneConnected)
        {
            return;
        }

        _xplaneAdapter.UpdateComHeadsetState(1, _com1OnHeadset);
        _xplaneAdapter.UpdateComHeadsetState(2, _com2OnHeadset);
    }

    private void OnVuLevelChanged(object? sender, double e)
    {
        // Update X-Plane header VU bar with microphone level when PTT is pressed.
        if (_xplaneAdapter.IsXplaneConnected)
        {
            // The simulator receives the microphone level only while PTT is pressed and 0
            // otherwise. Subscribers below always receive the raw level.
            var micVu = _radioStack?.PttPressed == true ? (float)e : 0.0f;
            _xplaneAdapter.UpdateVuLevel(micVu);
        }

        // Forward VU level to subscribers
        VuLevelChanged?.Invoke(this, e);
    }



    /// <summary>
    /// Replaces the device list, then picks the speaker and the headset separately. A device whose
    /// Id matches the configured one is used. Otherwise the default device is used, or failing that
    /// the first, and that choice is saved to configuration. Both may end up on the same device. An
    /// empty list selects nothing but still raises the event.
    /// </summary>
    private void OnPlaybackDevicesChanged(object? sender, PlaybackDevicesChangedEventArgs e)
    {
        _playbackDevices.Clear();
        foreach (var device in e.Devices)
        {
            _playbackDevices.Add(device);
        }

        var speaker = _playbackDevices.FirstOrDefault(d => d.Id.ToString() == _miretroConfig.SpeakerDeviceId);
        if (speaker == null && _playbackDevices.Count > 0)
        {
            speaker = _playbackDevices.FirstOrDefault(d => d.IsDefault) ?? _playbackDevices[0];
            _miretroConfig.SpeakerDeviceId = speaker.Id;
            _miretroConfig.SaveConfig();
        }
        if (speaker != null)
        {
            _mirolorClient?.SetSpeakerDevice(speaker.Id);
        }

        var headset = _playbackDevices.FirstOrDefault(d => d.Id.ToString() == _miretroConfig.HeadsetDeviceId);
        if (headset == null && _playbackDevices.Count > 0)
        {
            headset = _playbackDevices.FirstOrDefault(d => d.IsDefault) ?? _playbackDevices[0];
            _miretroConfig.HeadsetDeviceId = headset.Id;
            _miretroConfig.SaveConfig();
        }
        if (headset != null)
        {
            _mirolorClient?.SetHeadsetDevice(headset.Id);
        }

        PlaybackDevicesChanged?.Invoke(this, e);
    }


    /// <summary>
    /// Uses the same fallback as playback devices: the configured Id, then the default device, then
    /// the first. A fallback choice is written back to configuration.
    /// </summary>
    private void OnCaptureDevicesChanged(object? sender, CaptureDevicesChangedEventArgs e)
    {
        _captureDevices.Clear();
        foreach (var device in e.Devices)
        {
            _captureDevices.Add(device);
        }

        var capture = _captureDevices.FirstOrDefault(d => d.Id.ToString() == _miretroConfig.CaptureDeviceId);
        if (capture == null && _captureDevices.Count > 0)
        {
            capture = _captureDevices.FirstOrDefault(d => d.IsDefault) ?? _captureDevices[0];
            _miretroConfig.CaptureDeviceId = capture.Id;
            _miretroConfig.SaveConfig();
        }
        if (capture != null)
        {
            _mirolorClient?.SetCaptureDevice(capture.Id);
        }

        CaptureDevicesChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Matches the configured value against backend names first, then against Ids. Without a match
    /// the first backend is used and its name is saved. Unlike devices, there is no default-flag
    /// fallback.
    /// </summary>
    private void OnBackendsChanged(object? sender, AudioBackendsChangedEventArgs e)
    {
        _audioBackends.Clear();
        foreach (var backendDict in e.Backends)
        {
            _audioBackends.Add(new AudioBackendInfo(backendDict.Key, backendDict.Value));
        }

        var backend = _audioBackends.FirstOrDefault(b => b.Name == _miretroConfig.AudioBackend) ??
            _audioBackends.FirstOrDefault(b => b.Id.ToString() == _miretroConfig.AudioBackend);

        if (backend == null && _audioBackends.Count > 0)
        {
            backend = _audioBackends[0];
            _miretroConfig.AudioBackend = backend.Name;
            _miretroConfig.SaveConfig();
        }
        if (backend != null)
        {
            _mirolorClient?.SetAudioBackend(backend.Id);
        }

        BackendsChanged?.Invoke(this, e);
    }

    /// <summary>
    /// Declared async void, so callers cannot await it or observe its errors. Every exception is
    /// therefore caught and logged here. Both credentials are trimmed before they are sent.
    /// </summary>
    private async void ConnectVoice()
    {
        try
        {
            if (_mirolorClient == null)
                throw new InvalidOperationException("MIROLOR client is not initialized.");

            if (string.IsNullOrEmpty(_networkManager.Callsign))
                throw new InvalidOperationException("Callsign is not set.");

            _mirolorClient.SetCredentials(_miretroConfig.UserId.Trim(), _miretroConfig.PasswordDecrypted.Trim());
            _mirolorClient.SetCallsign(_networkManager.Callsign);
            await _mirolorClient.ConnectAsync();
        }
        catch (Exception e)
        {
            Log.Error(e, "Error connecting to voice server");
        }
    }

    /// <summary>
    /// Holds one COM's complete setup for the client. BuildFrequencyConfigurations always gives it
    /// a single playback output, which is why ConfigureRadio reads PlaybackOutputs[0].
    /// </summary>
    private readonly record struct FrequencyConfiguration
    {
        public FrequencyConfiguration(string RadioId, uint TunedFrequency, uint Frequency, StationAliasResolver.AliasMatch? Alias, IReadOnlyList<PlaybackOutputConfiguration> PlaybackOutputs, bool RxEnabled, bool TxEnabled)
        {
            this.RadioId = RadioId;
            this.TunedFrequency = TunedFrequency;
            this.Frequency = Frequency;
            this.Alias = Alias;
            this.PlaybackOutputs = PlaybackOutputs;
            this.RxEnabled = RxEnabled;
            this.TxEnabled = TxEnabled;
        }

        public string RadioId { get; }
        public uint TunedFrequency { get; }
        /// <summary>MIROLOR frequency to actually tune (the station frequency when aliased).</summary>
        public uint Frequency { get; }
        public StationAliasResolver.AliasMatch? Alias { get; }
        public IReadOnlyList<PlaybackOutputConfiguration> PlaybackOutputs { get; }
        public bool RxEnabled { get; }
        public bool TxEnabled { get; }
    }

    /// <summary>
    /// Holds one COM's computed values before BuildFrequencyConfigurations assigns it a radio id.
    /// </summary>
    private readonly record struct SingleComFrequencyConfiguration
    {
        public SingleComFrequencyConfiguration(uint TunedFrequency, uint Frequency, StationAliasResolver.AliasMatch? Alias, PlaybackOutputConfiguration PlaybackOutput, bool RxEnabled, bool TxEnabled)
        {
            this.TunedFrequency = TunedFrequency;
            this.Frequency = Frequency;
            this.Alias = Alias;
            this.PlaybackOutput = PlaybackOutput;
            this.RxEnabled = RxEnabled;
            this.TxEnabled = TxEnabled;
        }

        public uint TunedFrequency { get; }
        /// <summary>MIROLOR frequency to actually tune (the station frequency when aliased).</summary>
        public uint Frequency { get; }
        public StationAliasResolver.AliasMatch? Alias { get; }
        public PlaybackOutputConfiguration PlaybackOutput { get; }
        public bool RxEnabled { get; }
        public bool TxEnabled { get; }
    }

    /// <summary>
    /// Keeps a callsign if it is still transmitting, whatever its age, or if it was last heard
    /// within 60 seconds, and lists the newest first. For example, a call that ended 90 seconds ago
    /// is dropped, while one that began five minutes ago with no end is kept.
    /// </summary>
    public IReadOnlyList<RecentTransmission> GetRecentTransmissions()
    {
        var cutoff = DateTime.UtcNow - TimeSpan.FromSeconds(60);
        return _recentTransmissions
            .Where(kvp => kvp.Value.IsTransmitting || kvp.Value.LastSeenUtc >= cutoff)
            .Select(kvp => new RecentTransmission(kvp.Key, kvp.Value.Frequency, kvp.Value.LastSeenUtc, kvp.Value.IsTransmitting))
            .OrderByDescending(t => t.LastSeenUtc)
            .ToList();
    }

    private void HandleNetworkConnected(NetworkConnected e)
    {
        // For a tower view, both the radio stack replay and the voice connection are skipped.
        if (e.IsTowerView)
            return; // Tower view recieved, do not connect to voice server
        // The simulator link publishes its radio stack only when it changes, so the one it holds
        // is taken up here: it may have come before voice started, or before a disconnect cleared it.
        if (_radioStack == null && _xplaneAdapter.CurrentRadioStack is { } radioStack)
            HandleRadioStackStateChanged(new RadioStackStateChanged(radioStack));
        // Returns at the first await inside ConnectVoice, and any connection failure is only
        // logged.
        ConnectVoice();
    }

    /// <summary>
    /// Publishes receive-end events for both tuned frequencies so listeners clear their indicators,
    /// then resets all session state. _radioStack is nulled last, which lets the next network
    /// connect replay the adapter's current stack.
    /// </summary>
    private void HandleNetworkDisconnected(NetworkDisconnected e)
    {
        if (_radioStack != null)
        {
            EventBus.Instance.Publish(new FrequencyRxEnd((uint)_radioStack.Com1Frequency));
            EventBus.Instance.Publish(new FrequencyRxEnd((uint)_radioStack.Com2Frequency));
        }

        _recentTransmissions.Clear();
        _controllerFrequencies.Clear();
        lock (_aliasLock)
        {
            _controllerNetworkFrequencies.Clear();
        }
        Array.Clear(_effectiveFrequencies);
        Array.Clear(_activeAliases);

        ClearActiveRadioRxStates();
        ClearActiveStationCallsigns();

        if (_xplaneAdapter.IsXplaneConnected)
        {
            _xplaneAdapter.UpdateVuLevel(0f);
        }

        // The disconnect is started but not awaited.
        _ = _mirolorClient?.DisconnectAsync();

        _radioStack = null;
    }

    /// <summary>
    /// Rewires both COMs with the configured volumes, then refreshes the displayed callsigns. Both
    /// steps are skipped without a client or a stack.
    /// </summary>
    private void ReapplyRadioStack()
    {
        if (_mirolorClient == null || _radioStack == null)
            return;

        ApplyRadioStackConfiguration((_miretroConfig.Com1Volume, _miretroConfig.Com2Volume));
        RefreshPublishedStationCallsigns();
    }

    /// <summary>
    /// Without a stack, both callsign displays are blanked.
    /// </summary>
    private void RefreshPublishedStationCallsigns()
    {
        if (_radioStack == null)
        {
            ClearActiveStationCallsigns();
            return;
        }

        PublishStationCallsignForCom(1, _radioStack.Com1Frequency);
        PublishStationCallsignForCom(2, _radioStack.Com2Frequency);
    }

    private void PublishStationCallsignForCom(int comNumber, int frequency)
    {
        if (!ShouldPublishStationCallsignForCom(comNumber))
        {
            _xplaneAdapter.UpdateStationCallsign(comNumber, string.Empty);
            return;
        }

        _xplaneAdapter.UpdateStationCallsign(comNumber, ResolveStationCallsign(frequency));
    }

    /// <summary>
    /// Returns the first controller whose normalized frequency equals the tuned one, in dictionary
    /// enumeration order, or an empty string when none matches.
    /// </summary>
    private string ResolveStationCallsign(int frequency)
    {
        var normalizedFrequency = FrequencyFormatter.Normalize(frequency);
        foreach (var (callsign, atcFrequency) in _controllerFrequencies)
        {
            if (atcFrequency == normalizedFrequency)
            {
                return callsign;
            }
        }   

        return string.Empty;
    }

    /// <summary>
    /// The headset flag chooses the device. With channels split, COM1 goes left and COM2 goes
    /// right; otherwise both channels are used. The channel rule is the same for speaker and
    /// headset, and only the route differs.
    /// </summary>
    private (PlaybackDeviceRoute route, PlaybackChannel channel) GetComRouting(int comNumber)
    {
        var splitAudioChannels = _liveSplitAudioChannels;

        if (!(comNumber == 1 ? _com1OnHeadset : _com2OnHeadset))
        {
            var channel = splitAudioChannels
                ? (comNumber == 1 ? PlaybackChannel.Left : PlaybackChannel.Right)
                : PlaybackChannel.Both;
            return (PlaybackDeviceRoute.Speaker, channel);
        }

        var headsetChannel = splitAudioChannels
            ? (comNumber == 1 ? PlaybackChannel.Left : PlaybackChannel.Right)
            : PlaybackChannel.Both;
        return (PlaybackDeviceRoute.Headset, headsetChannel);
    }

    /// <summary>
    /// Removes both radios, then adds COM1 at index 0 and COM2 at index 1. A null argument uses
    /// both live volumes, and a null element in the tuple uses that COM's live volume.
    /// </summary>
    private void ApplyRadioStackConfiguration((int? Com1Volume, int? Com2Volume)? volumeOverrides = null)
    {
        if (_mirolorClient == null || _radioStack == null)
        {
            return;
        }

        lock (_radioConfigLock)
        {
            _mirolorClient.RemoveFrequency("COM1");
            _mirolorClient.RemoveFrequency("COM2");

            foreach (var (config, index) in BuildFrequencyConfigurations(volumeOverrides).Select((config, index) => (config, index)))
            {
                // The effective frequency is recorded before the radio is configured, with COM
                // number index + 1, so receive events mapped afterwards see the new wiring.
                TrackEffectiveFrequency(index + 1, config);
                ConfigureRadio(config, index);
            }
        }
    }

    private void ConfigureRadio(FrequencyConfiguration config, int index)
    {
        if (_mirolorClient == null)
        {
            return;
        }

        // AddFrequency receives a fixed speaker route on both channels. The COM's computed route,
        // channel and gain are then supplied through SetPlaybackOutputs.
        _mirolorClient.AddFrequency(
            config.RadioId,
            config.Frequency, 
            PlaybackDeviceRoute.Speaker, 
            PlaybackChannel.Both,
            index);

        _mirolorClient.SetPlaybackOutputs(config.RadioId, config.PlaybackOutputs);
        _mirolorClient.SetRx(config.RadioId, config.RxEnabled);
        _mirolorClient.SetTx(config.RadioId, config.TxEnabled);

        var output = config.PlaybackOutputs[0];
        Log.Information("Voice radio configured: Radio={Radio} Tuned={Tuned} Frequency={Frequency} Rx={Rx} Tx={Tx} Route={Route} Channel={Channel} Gain={Gain:F2}",
            config.RadioId,
            FrequencyFormatter.DescribeForLog(config.TunedFrequency),
            FrequencyFormatter.DescribeForLog(config.Frequency),
            config.RxEnabled,
            config.TxEnabled,
            output.PlaybackDeviceRoute,
            output.Channel,
            output.Gain);

        // A zero frequency skips this check. Any other frequency the client does not report as
        // active only produces a warning.
        if (config.Frequency != 0 && !_mirolorClient.IsFrequencyActive(config.Frequency))
        {
            Log.Warning("Voice radio {Radio} is not active in the MIROLOR client after configuration (Frequency={Frequency}); voice will not work on this radio",
                config.RadioId,
                FrequencyFormatter.DescribeForLog(config.Frequency));
        }
    }

    /// <summary>
    /// Sends only the playback outputs, leaving frequencies, rx/tx and _effectiveFrequencies
    /// unchanged.
    /// </summary>
    private void ApplyPlaybackOutputsOnly((int? Com1Volume, int? Com2Volume)? volumeOverrides = null)
    {
        if (_mirolorClient == null || _radioStack == null)
        {
            return;
        }

        foreach (var config in BuildFrequencyConfigurations(volumeOverrides))
        {
            _mirolorClient.SetPlaybackOutputs(config.RadioId, config.PlaybackOutputs);
        }
    }

    private IEnumerable<FrequencyConfiguration> BuildFrequencyConfigurations((int? Com1Volume, int? Com2Volume)? volumeOverrides)
    {
        // Every caller returns early when _radioStack is null before reaching this point.
        var radioStack = _radioStack!;

        var comOneConfig = BuildComFrequencyConfiguration(
            (uint)radioStack.Com1Frequency,
            radioStack.Com1RxEnabled == true,
            radioStack.Com1TxEnabled == true,
            GetComRouting(1),
            volumeOverrides?.Com1Volume ?? _liveCom1Volume);
        
        var comTwoConfig = BuildComFrequencyConfiguration(
            (uint)radioStack.Com2Frequency,
            radioStack.Com2RxEnabled == true,
            radioStack.Com2TxEnabled == true,
            GetComRouting(2),
            volumeOverrides?.Com2Volume ?? _liveCom2Volume);

        // The returned order, COM1 then COM2, is what gives each radio its index in
        // ApplyRadioStackConfiguration.
        return
        [
            new FrequencyConfiguration(
                "COM1",
                comOneConfig.TunedFrequency,
                comOneConfig.Frequency,
                comOneConfig.Alias,
                [comOneConfig.PlaybackOutput],
                comOneConfig.RxEnabled,
                comOneConfig.TxEnabled),
            new FrequencyConfiguration(
                "COM2",
                comTwoConfig.TunedFrequency,
                comTwoConfig.Frequency,
                comTwoConfig.Alias,
                [comTwoConfig.PlaybackOutput],
                comTwoConfig.RxEnabled,
                comTwoConfig.TxEnabled)
        ];
    }

    /// <summary>
    /// Alias resolution runs on every build, so each rewrite picks up controller or alias changes
    /// made since the last one.
    /// </summary>
    private SingleComFrequencyConfiguration BuildComFrequencyConfiguration(uint tunedFrequency, bool rxEnabled, bool txEnabled, (PlaybackDeviceRoute route, PlaybackChannel channel) routing, int volumePercent)
    {
        var gain = VolumePercentToGain(volumePercent);
        var alias = ResolveAlias(tunedFrequency);
        // When the tuned frequency is actually the network side of an aliased HF frequency, tune in the
        // station frequency instead.
        var technicalFrequency = alias?.StationFrequencyHz ?? tunedFrequency;
        var playbackOutput = new PlaybackOutputConfiguration
        {
            PlaybackDeviceRoute = routing.route,
            Channel = routing.channel,
            Gain = gain,
            RxEnabled = rxEnabled
        };

        return new SingleComFrequencyConfiguration(
            tunedFrequency,
            technicalFrequency,
            alias,
            playbackOutput,
            rxEnabled,
            txEnabled);
    }

    /// <summary>
    /// Logs when an aliased COM moves to a different station frequency, or when a COM stops being
    /// aliased. In both cases it then stores the new alias and frequency for that COM.
    /// </summary>
    private void TrackEffectiveFrequency(int comNumber, FrequencyConfiguration config)
    {
        var index = comNumber - 1;
        var previousAlias = _activeAliases[index];
        if (config.Alias != null)
        {
            if (config.Frequency != _effectiveFrequencies[index])
                Log.Information("COM{Com} aliased: Tuned={Tuned} Station={Station}={StationFrequency} Controller={Controller}",
                    comNumber, FrequencyFormatter.DescribeForLog(config.TunedFrequency), config.Alias.StationName,
                    FrequencyFormatter.DescribeForLog(config.Frequency), config.Alias.ControllerCallsign);
        }
        else if (previousAlias != null)
        {
            Log.Information("COM{Com} no longer aliased: Tuned={Tuned} (was {Station})",
                comNumber, FrequencyFormatter.DescribeForLog(config.TunedFrequency), previousAlias.StationName);
        }
        _activeAliases[index] = config.Alias;
        _effectiveFrequencies[index] = config.Frequency;
    }

    /// <summary>
    /// Maps a volume percentage to gain. The input is clamped to 0–150%. A value at or below 0
    /// gives 0, values up to 100% follow x^0.8, and above that the gain rises with slope 3. For
    /// example, 25% gives ≈0.330, 100% gives 1.0, 120% gives 1.6 and 200% clamps to 150%, giving
    /// 2.5.
    /// </summary>
    private float VolumePercentToGain(int volumePercent)
    {
        var normalized = Math.Clamp(volumePercent / 100.0f, 0.0f, 1.5f);
        if (normalized <= 0.0f)
        {
            return 0.0f;
        }

        if (normalized <= 1.0f)
        {
            return MathF.Pow(normalized, 0.8f);
        }

        return 1.0f + ((normalized - 1.0f) * 3.0f);
    }

}
