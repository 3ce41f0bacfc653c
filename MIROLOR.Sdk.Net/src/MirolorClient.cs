using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MIROLOR.Sdk.Net.Core.Api;
using MIROLOR.Sdk.Net.Core.Audio;
using MIROLOR.Sdk.Net.Core.Voice;
using MIROLOR.Sdk.Net.Core.Voice.Models;
using MIROLOR.Sdk.Net.Domain.Api;
using MIROLOR.Sdk.Net.Domain.Audio;
using MIROLOR.Sdk.Net.Domain.Events;
using MIROLOR.Sdk.Net.Domain.Radio;
using MIROLOR.Sdk.Net.Domain.Session;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace MIROLOR.Sdk.Net;

public class MirolorClient : IDisposable
{
    private readonly ILogger _logger;

    private readonly ApiSession _apiSession;
    private readonly VoiceSession _voiceSession;
    private readonly MiniAudioDeviceManager _audioManager;
    private readonly RadioSimulation _radioStack;
    private readonly ClientType _clientType;
    private readonly System.Threading.Timer? _transceiverUpdateTimer;

    private CancellationTokenSource? _cts;
    private string _callsign = string.Empty;
    private bool _ptt;
    private bool _wantPtt;
    private bool _txUpdatePending;
    private readonly object _pttLock = new();

    public event EventHandler<ApiServerConnectedEventArgs>? ApiServerConnected;
    public event EventHandler<ApiServerDisconnectedEventArgs>? ApiServerDisconnected;
    public event EventHandler<PttStateChangedEventArgs>? PttStateChanged;

    /// <summary>
    /// History of radio transmissions per frequency.
    /// Key = frequency, value = list of transmit records (most recent last).
    /// Automatically populated from StationRxBegin/StationRxEnd events.
    /// Entries older than 3 transmissions per frequency are trimmed.
    /// </summary>
    public Dictionary<uint, List<StationTransmitRecord>> StationTransmitHistory { get; } = new();

    public MirolorClient(string clientName, ClientType clientType = ClientType.Pilot, string baseUrl = "https://voice1.quamerio.net", ILoggerFactory? loggerFactory = null)
    {
        loggerFactory ??= NullLoggerFactory.Instance;
        _logger = loggerFactory.CreateLogger<MirolorClient>();
        _cts = new CancellationTokenSource();
        _clientType = clientType;

        var apiLogger = loggerFactory.CreateLogger<ApiSession>();
        var audioLogger = loggerFactory.CreateLogger<MiniAudioDeviceManager>();
        var voiceLogger = loggerFactory.CreateLogger<VoiceSession>();
        var radioLogger = loggerFactory.CreateLogger<RadioSimulation>();

        _apiSession = new ApiSession(clientName, baseUrl, apiLogger);
        _voiceSession = new VoiceSession(_apiSession, voiceLogger);
        _audioManager = new MiniAudioDeviceManager(audioLogger);
        // The radio stack sends through the voice session's UDP channel, so the voice session must
        // be built first.
        _radioStack = new RadioSimulation(_voiceSession.UdpChannel, clientType == ClientType.Pilot ? TransceiverSourceMode.Pilot : TransceiverSourceMode.Controller, radioLogger);

        // The audio manager is wired to the radio stack's devices here, and the same wiring is
        // repeated in Reset because Reset rebuilds radio state.
        _audioManager.SetCaptureSink(_radioStack);
        _audioManager.SetHeadsetSource(_radioStack.HeadsetDevice);
        _audioManager.SetSpeakerSource(_radioStack.SpeakerDevice);

        // Subscribe to core events
        _apiSession.StateChanged += OnApiSessionStateChanged;
        _voiceSession.StateChanged += OnVoiceSessionStateChanged;
        _audioManager.BackendsChanged += OnBackendsChanged;
        _audioManager.CaptureDevicesChanged += OnCaptureDevicesChanged;
        _audioManager.PlaybackDevicesChanged += OnPlaybackDevicesChanged;
        _radioStack.VuLevelChanged += OnVuLevelChanged;
        _radioStack.StationRxBegin += OnStationRxBegin;
        _radioStack.StationRxEnd += OnStationRxEnd;
        _radioStack.FrequencyRxBegin += OnFrequencyRxBegin;
        _radioStack.FrequencyRxEnd += OnFrequencyRxEnd;

        // The timer is created stopped. It only runs between the API reaching Running and a
        // disconnect or error.
        _transceiverUpdateTimer = new Timer(SendTransceiverUpdate, null, Timeout.Infinite, Timeout.Infinite);

        var sdkVersion = typeof(MirolorClient).Assembly
            .GetCustomAttributes(typeof(System.Reflection.AssemblyInformationalVersionAttribute), inherit: false)
            .OfType<System.Reflection.AssemblyInformationalVersionAttribute>()
            .FirstOrDefault()?.InformationalVersion ?? "unknown";

        _logger.LogInformation("MIROLOR.Sdk.Net client initialized (Version={SdkVersion}, Client={ClientName}, BaseUrl={BaseUrl})", sdkVersion, clientName, baseUrl);
    }

    #region Public Events
    /// <summary>API session has encountered an error.</summary>
    public event EventHandler<ApiSessionErrorEventArgs>? ApiServerError;

    /// <summary>Voice session has connected.</summary>
    public event EventHandler<VoiceServerConnectedEventArgs>? VoiceServerConnected;

    /// <summary>Voice session has disconnected.</summary>
    public event EventHandler<VoiceServerDisconnectedEventArgs>? VoiceServerDisconnected;

    /// <summary>Voice session encountered an error.</summary>
    public event EventHandler<VoiceSessionErrorEventArgs>? VoiceSessionError;

    /// <summary>Available audio backends enumerated or changed.</summary>
    public event EventHandler<AudioBackendsChangedEventArgs>? BackendsChanged;

    /// <summary>Audio capture (input) devices enumerated or changed.</summary>
    public event EventHandler<CaptureDevicesChangedEventArgs>? CaptureDevicesChanged;

    /// <summary>Audio playback (output) devices enumerated or changed.</summary>
    public event EventHandler<PlaybackDevicesChangedEventArgs>? PlaybackDevicesChanged;

    /// <summary>VU meter level updated (0.0 silence to 1.0 full-scale).</summary>
    public event EventHandler<double>? VuLevelChanged;

    /// <summary>A remote station has started transmitting on an active frequency.</summary>
    public event EventHandler<StationRxEventArgs>? StationRxBegin;

    /// <summary>A remote station has stopped transmitting on an active frequency.</summary>
    public event EventHandler<StationRxEventArgs>? StationRxEnd;

    /// <summary>Any station has started transmitting on a frequency (active or monitored).</summary>
    public event EventHandler<FrequencyRxEventArgs>? FrequencyRxBegin;

    /// <summary>Any station has stopped transmitting on a frequency (active or monitored).</summary>
    public event EventHandler<FrequencyRxEventArgs>? FrequencyRxEnd;
    #endregion

    #region Public Properties
    /// <summary>The callsign this client is using.</summary>
    public string Callsign => _callsign;

    /// <summary>True when the API session is connected.</summary>
    public bool IsApiConnected
    {
        get
        {
            var current = _apiSession.State;
            // Reconnecting still counts as connected, so configuration changes keep posting
            // updates while the API recovers.
            return current == ApiSessionState.Running || current == ApiSessionState.Reconnecting;
        }
    }

    /// <summary>True when the voice session is connected.</summary>
    public bool IsVoiceConnected => _voiceSession.IsConnected;
    #endregion

    #region Public Methods

    /// <summary>Sets the username and password to authenticate with the server.</summary>
    public void SetCredentials(string username, string password)
    {
        // Credentials can change only while fully disconnected, which includes not being in
        // Reconnecting or Error.
        if (_apiSession.State != ApiSessionState.Disconnected)
        {
            throw new InvalidOperationException("Cannot set credentails while connected");
        }

        _apiSession.SetCredentials(username, password);
    }

    /// <summary>Sets the callsign to both the radio stack and the voice session.</summary>
    public void SetCallsign(string callsign)
    {
        // The callsign is fixed while voice is up. It is trimmed and upper-cased, so "  ab12 "
        // becomes "AB12".
        if (IsVoiceConnected)
        {
            throw new InvalidOperationException("Cannot set callsign while connected.");
        }

        if (string.IsNullOrWhiteSpace(callsign))
        {
            throw new ArgumentException("Callsign cannot be null or empty.");
        }

        var normalized = callsign.Trim().ToUpperInvariant();
        _radioStack.SetCallsign(normalized);
        _voiceSession.SetCallsign(normalized);
        _callsign = normalized;
    }

    /// <summary>
    /// Establish API and Voice Connections
    /// </summary>
    public async System.Threading.Tasks.Task ConnectAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Connect requested (ApiConnected={IsApiConnected}, VoiceConnected={IsVoiceConnected})", IsApiConnected, IsVoiceConnected);

        // A new token source replaces the previous one without disposing it. Cancelling in
        // DisconnectAsync affects only the work started by the most recent connect.
        _cts = new CancellationTokenSource();

        // Each call advances just one stage. When the API is down it connects only the API, and
        // voice follows from the Running handler. When the API is already up it connects only
        // voice.
        if (!IsApiConnected)
        {
            // States such as Reconnecting or Error are refused quietly here rather than forcing a
            // new connect.
            if (_apiSession.State != ApiSessionState.Disconnected)
            {
                _logger.LogWarning("API state is not disconnected: {State}", _apiSession.State);
                return;
            }

            _logger.LogInformation("Connecting to API session");
            await _apiSession.ConnectAsync(cancellationToken);
        }
        else
        {
            _logger.LogInformation("API connected, connecting to voice session");
            await _voiceSession.ConnectAsync(cancellationToken);
        }
    }

    /// <summary>Disconnects from the MIROLOR.Sdk.Net Server</summary>
    public async System.Threading.Tasks.Task DisconnectAsync(CancellationToken cancellationToken = default)
    {
        _logger.LogInformation("Disconnect requested by client");

        if (_cts != null)
        {
            await _cts.CancelAsync();
        }

        StopTransceiverUpdateTimer();

        // When voice is connected, only voice is disconnected. The API is then closed by the voice
        // Disconnected handler. Local radio state is reset only on this path.
        if (IsVoiceConnected)
        {
            await _voiceSession.DisconnectAsync(false, cancellationToken);
            Reset();
        }
        else
        {
            _apiSession.Disconnect();
        }
    }

    /// <summary>Fetches and returns the current station list/aliases visible to this client.</summary>
    public async System.Threading.Tasks.Task<List<Station>> GetStationAliasesAsync(CancellationToken cancellationToken = default)
    {
        return await _apiSession.GetStationAliasesAsync(cancellationToken);
    }

    /// <summary>Sets (or replaces) the list of speaker playback outputs for a radio.</summary>
    public void SetPlaybackOutputs(string radioId, IReadOnlyList<PlaybackOutputConfiguration> playbackOutputs)
    {
        _radioStack.SetPlaybackOutputs(radioId, playbackOutputs);
    }

    /// <summary>Enumerate available audio backends. Results are delivered via the BackendsChanged event.</summary>
    public void EnumerateAudioBackends()
    {
        _audioManager.EnumerateBackends();
    }

    /// <summary>Selects and initializes the given audio backend, tears down existing backend if active.</summary>
    public bool SetAudioBackend(AudioBackend backend)
    {
        return _audioManager.SetBackendAndReinitialize(backend);
    }

    /// <summary>Select and start capturing audio device for microphone input.</summary>
    public bool SetCaptureDevice(string deviceId)
    {
        return _audioManager.StartCaptureDevice(deviceId);
    }

    /// <summary>Select and start rendering audio device for headset output.</summary>
    public bool SetHeadsetDevice(string deviceId)
    {
        return _audioManager.SetHeadsetDevice(deviceId);
    }

    /// <summary>Select and start rendering audio device for speaker output.</summary>
    public bool SetSpeakerDevice(string deviceId)
    {
        return _audioManager.SetSpeakerDevice(deviceId);
    }

    /// <summary>Enables or disables audio effects that apply during for rx/tx operations.</summary>
    public void SetEnableRadioEffects(bool enable)
    {
        _radioStack.SetEnableRadioEffects(enable);
    }

    /// <summary>Enables AGC (automatic gain control) on incoming audio packets.</summary>
    public void SetEnableIncomingAgc(bool enable)
    {
        _radioStack.SetEnableIncomingAgc(enable);
    }

    /// <summary>Enables Squelch on HF-band incoming audio packets.</summary>
    public void SetEnableHfSquelch(bool enable)
    {
        _radioStack.SetEnableHfSquelch(enable);
    }

    /// <summary>Enables separate encoding and rendering channels for each speaker/headset configured.</summary>
    public void SetSplitAudioChannels(bool enable)
    {
        // The split-channel setting must be applied to both the encoder side and the renderer so
        // their channel layouts match.
        _radioStack.SetSplitAudioChannels(enable);
        _audioManager.SetSplitAudioChannels(enable);
    }

    /// <summary>Registers a receiving frequency on the given radio.</summary>
    public void AddFrequency(
        string radioId,
        uint frequency,
        PlaybackDeviceRoute playbackDeviceRoute = PlaybackDeviceRoute.Speaker,
        PlaybackChannel channel = PlaybackChannel.Both,
        int? sortOrder = null)
    {
        _radioStack.AddFrequency(radioId, frequency, playbackDeviceRoute, channel, sortOrder);
        // Configuration changes are pushed immediately when both links are up. When they are not,
        // the change waits for the next periodic update after connecting.
        TriggerTransceiverUpdate();
    }

    /// <summary>Returns true if the radio has been set to receive on the given frequency.</summary>
    public bool IsFrequencyActive(uint frequency)
    {
        return _radioStack.IsFrequencyActive(frequency);
    }

    /// <summary>Unregisters a frequency entirely.</summary>
    public void RemoveFrequency(string radioId)
    {
        _radioStack.RemoveFrequency(radioId);
        TriggerTransceiverUpdate();
    }

    /// <summary>Controls Enabling Rx on given frequency.</summary>
    public void SetRx(string radioId, bool enabled)
    {
        _radioStack.SetRx(radioId, enabled);
        TriggerTransceiverUpdate();
    }

    /// <summary>Controls Enabling Tx on given frequency. Only one radio can have Tx enabled at a time.</summary>
    public void SetTx(string radioId, bool enabled)
    {
        _radioStack.SetTx(radioId, enabled);
        TriggerTransceiverUpdate();
    }

    /// <summary>
    /// Open/Closes gate when pressing the Push To Talk button.
    /// If the previous transceiver update hasn't regsitered this will
    /// wait until it responds without error to sending the update above.
    /// </summary>
    public void SetPtt(bool pttDown)
    {
        lock (_pttLock)
        {
            // Pressing PTT while a transceiver update is still in flight does not open the gate. It
            // records the wish, pushes a fresh update and returns, and UnguardPtt opens the gate once
            // an update reports success.
            if (pttDown)
            {
                _wantPtt = true;
                if (_txUpdatePending)
                {
                    _logger.LogDebug("Wanted an open PTT mid-update, guarding");
                    TriggerTransceiverUpdate();
                    return;
                }
            }
            else
            {
                _wantPtt = false;
            }

            // Repeated presses or releases in the same state are ignored here, so SetPtt on the radio
            // stack and PttStateChanged fire only on a real change.
            if (_wantPtt == _ptt) return;

            _ptt = _wantPtt;
            _radioStack.SetPtt(_ptt);

            if (_ptt)
            {
                _logger.LogDebug("Opened PTT");
                PttStateChanged?.Invoke(this, new PttStateChangedEventArgs(true));
            }
            else if (!_wantPtt)
            {
                _logger.LogDebug("Closed PTT");
                PttStateChanged?.Invoke(this, new PttStateChangedEventArgs(false));
            }
        }
    }

    /// <summary>
    /// Set the radio gain per radio
    /// </summary>
    public void SetRadioGain(string radioId, float gain)
    {
        _radioStack.SetOutputGain(radioId, gain);
    }

    /// <summary>Sets microphone input gain (0.0–1.0).</summary>
    public void SetInputGain(float gain)
    {
        _radioStack.SetInputGain(gain);
    }

    /// <summary>
    /// Set the current position of the client.
    /// Required for HF Propagation to be simulated.
    /// </summary>
    public void SetClientPosition(double lat, double lon, double heightAgl, double heightMsl)
    {
        _radioStack.SetClientPosition(lat, lon, heightAgl, heightMsl);
    }
    #endregion

    #region Private Methods
    private void OnVuLevelChanged(object? sender, double e)
    {
        VuLevelChanged?.Invoke(this, e);
    }

    private void OnBackendsChanged(object? sender, Dictionary<AudioBackend, string> backends)
    {
        BackendsChanged?.Invoke(this, new AudioBackendsChangedEventArgs { Backends = backends });
    }

    private void OnCaptureDevicesChanged(object? sender, List<AudioDeviceInfo> devices)
    {
        CaptureDevicesChanged?.Invoke(this, new CaptureDevicesChangedEventArgs { Devices = devices });
    }

    private void OnPlaybackDevicesChanged(object? sender, List<AudioDeviceInfo> devices)
    {
        PlaybackDevicesChanged?.Invoke(this, new PlaybackDevicesChangedEventArgs { Devices = devices });
    }

    private void OnStationRxBegin(object? sender, StationRxEventArgs e)
    {
        // The public event is raised before the history is updated, so handlers see the history as
        // it was before this transmission.
        StationRxBegin?.Invoke(this, e);

        // Record transmit start time regardless of transceiver active status
        if (!StationTransmitHistory.TryGetValue(e.Frequency, out var records))
        {
            records = [];
            StationTransmitHistory[e.Frequency] = records;
        }

        // Remove only this callsign's previous entries — all other callsigns
        // on the same frequency must be preserved so multiple concurrent transmissions
        // (e.g. TEST1 and TEST2 both on 128000000) are all tracked correctly.
        records.RemoveAll(r => r.Callsign == e.Callsign);
        records.Add(new StationTransmitRecord(e.Callsign, DateTime.UtcNow));
    }

    private void OnStationRxEnd(object? sender, StationRxEventArgs e)
    {
        StationRxEnd?.Invoke(this, e);

        // Mark the transmit record's end time
        var records = StationTransmitHistory.GetValueOrDefault(e.Frequency) ?? [];
        var existing = records.Find(r => r.Callsign == e.Callsign);
        if (existing != null) existing.EndTime = DateTime.UtcNow;

        // Trim history for this frequency keeping only the 3 most recent transmissions
        TrimTransmitHistory(e.Frequency);
    }

    private void OnFrequencyRxBegin(object? sender, FrequencyRxEventArgs e)
    {
        FrequencyRxBegin?.Invoke(this, e);
    }

    private void OnFrequencyRxEnd(object? sender, FrequencyRxEventArgs e)
    {
        FrequencyRxEnd?.Invoke(this, e);
    }

    private void OnVoiceSessionStateChanged(VoiceSessionState state)
    {
        switch (state)
        {
            case VoiceSessionState.Connected:
                _logger.LogInformation("Voice session connected");
                VoiceServerConnected?.Invoke(this, new VoiceServerConnectedEventArgs());
                break;
            case VoiceSessionState.Disconnected:
                _logger.LogInformation("Voice session disconnected");
                // Losing or failing voice also tears down the API session, so the two links always
                // end together.
                StopTransceiverUpdateTimer();
                _apiSession.Disconnect();
                VoiceServerDisconnected?.Invoke(this, new VoiceServerDisconnectedEventArgs());
                break;
            case VoiceSessionState.Error:
                var voiceError = _voiceSession.LastError;
                _logger.LogWarning("Voice session error (Type={Error})", voiceError);
                StopTransceiverUpdateTimer();
                _apiSession.Disconnect();
                VoiceSessionError?.Invoke(this, new VoiceSessionErrorEventArgs(voiceError));
                break;
        }
    }

    private void OnApiSessionStateChanged(ApiSessionState state)
    {
        switch (state)
        {
            case ApiSessionState.Reconnecting:
                _logger.LogInformation("Reconnecting to MIROLOR API server");
                break;
            case ApiSessionState.Running:
                // API is now ready for voice
                _logger.LogInformation("Connected to MIROLOR API server");
                // The voice link is opened only on the first Running transition. The callsign is
                // pushed again because the voice session needs it before connecting. These calls
                // are not awaited, so their failures surface through state changes rather than
                // here.
                if (!IsVoiceConnected)
                {
                    _voiceSession.SetCallsign(Callsign);
                    _voiceSession.ConnectAsync(_cts?.Token ?? default);
                    _apiSession.GetStationAliasesAsync(_cts?.Token ?? default);
                }

                // The timer restarts on every Running transition, including a return to Running
                // after Reconnecting.
                StartTransceiverUpdateTimer();
                ApiServerConnected?.Invoke(this, new ApiServerConnectedEventArgs());
                break;
            case ApiSessionState.Disconnected:
                _logger.LogInformation("Disconnected from MIROLOR API Server. Terminating session.");
                StopTransceiverUpdateTimer();
                ApiServerDisconnected?.Invoke(this, new ApiServerDisconnectedEventArgs());
                break;
            case ApiSessionState.Error:
                _logger.LogError("Got error from MIROLOR API Server. Disconnecting session.");
                StopTransceiverUpdateTimer();
                ApiServerError?.Invoke(this, new ApiSessionErrorEventArgs(_apiSession.LastError));
                break;
            default:
                break;
        }

    }

    private void TrimTransmitHistory(uint frequency)
    {
        if (!StationTransmitHistory.TryGetValue(frequency, out var records)) return;

        // Keep only the 3 most recent completed transmissions; preserve any in-progress ones
        var older = records
            .Where(r => !r.IsTransmitting && r.EndTime.HasValue)
            .OrderByDescending(r => r.EndTime!.Value)
            .Skip(3)
            .ToList();

        // The list is replaced, not edited in place. Any reference to the old list taken earlier
        // no longer reflects the trim.
        StationTransmitHistory[frequency] = records.Except(older).ToList();
    }

    private void SendTransceiverUpdate(object? state)
    {
        if (!IsApiConnected || !IsVoiceConnected)
        {
            _logger.LogDebug("Skipping periodic transceiver update (ApiConnected={Api}, VoiceConnected={Voice})", IsApiConnected, IsVoiceConnected);
            return;
        }

        var transceivers = _radioStack.MakeTransceiverDto();
        // The flag stays set until the callback clears it, and SetPtt holds the gate closed while
        // it is set. If the callback never runs, presses keep being deferred.
        _txUpdatePending = true;
        _logger.LogDebug("Sending periodic transceiver update ({Count} transceivers)", transceivers.Count);
        // The callback may run on another thread. It clears the pending flag first, then either
        // opens a deferred PTT or logs why it stays closed.
        _voiceSession.PostTransceiverUpdate(transceivers, (bool success) =>
        {
            _txUpdatePending = false;
            if (success)
            {
                UnguardPtt();
            }
            else
            {
                WarnIfPttBlockedByFailedUpdate();
            }
        });

        // The cross-couple group update is posted alongside every transceiver update, and its
        // result is ignored.
        _voiceSession.PostCrossCoupleGroupUpdateAsync(_radioStack.MakeCrossCoupleGroupDto(), (bool _) => { });
    }

    private void TriggerTransceiverUpdate()
    {
        if (!IsApiConnected || !IsVoiceConnected)
        {
            _logger.LogDebug("Skipping transceiver update trigger (ApiConnected={Api}, VoiceConnected={Voice})", IsApiConnected, IsVoiceConnected);
            return;
        }

        var transceivers = _radioStack.MakeTransceiverDto();
        _logger.LogDebug("Triggering immediate transceiver update due to configuration change ({Count} transceivers)", transceivers.Count);
        _voiceSession.PostTransceiverUpdate(transceivers, (bool success) =>
        {
            // This path never sets _txUpdatePending. It still releases a deferred PTT on success,
            // so a press made during a periodic update can open on whichever update answers first.
            if (success) UnguardPtt();
            else WarnIfPttBlockedByFailedUpdate();
        });

        _voiceSession.PostCrossCoupleGroupUpdateAsync(_radioStack.MakeCrossCoupleGroupDto(), (bool _) => { });
    }

    private void StartTransceiverUpdateTimer()
    {
        // Pilots resend their transceiver set every 5000 ms and controllers every 60000 ms. A due
        // time of 0 sends the first update as soon as the timer starts, which happens each time
        // the API reaches Running.
        _logger.LogDebug("Starting transceiver update timer (Interval={IntervalMs}ms)", _clientType == ClientType.Pilot ? 5000 : 60000);
        _transceiverUpdateTimer?.Change(0, _clientType == ClientType.Pilot ? 5000 : 60000);
    }

    private void StopTransceiverUpdateTimer()
    {
        _logger.LogDebug("Stopping transceiver update timer");
        _transceiverUpdateTimer?.Change(Timeout.Infinite, Timeout.Infinite);
    }

    /// <summary>
    /// Nothing is retried here. The next trigger or timer tick is what can release the held PTT.
    /// </summary>
    private void WarnIfPttBlockedByFailedUpdate()
    {
        if (_wantPtt && !_ptt)
        {
            _logger.LogWarning("PTT is held but cannot open because the transceiver update failed; transmissions will not be sent until an update succeeds");
        }
    }

    /// <summary>
    /// This opens the gate only when PTT is still held (_wantPtt) and not yet open, so a release
    /// during the update keeps it closed.
    /// </summary>
    private void UnguardPtt()
    {
        lock (_pttLock)
        {
            if (_wantPtt && !_ptt)
            {
                _logger.LogDebug("PTT was guarded, checking");
                _ptt = true;
                _radioStack.SetPtt(true);
                PttStateChanged?.Invoke(this, new PttStateChangedEventArgs(true));
            }
        }
    }

    /// <summary>
    /// Reset memory after disconnected
    /// </summary>
    private void Reset()
    {
        // The audio sink and sources are attached again after the reset so capture and playback
        // keep pointing at the radio stack's current devices.
        _radioStack.Reset();

        _audioManager.SetCaptureSink(_radioStack);
        _audioManager.SetHeadsetSource(_radioStack.HeadsetDevice);
        _audioManager.SetSpeakerSource(_radioStack.SpeakerDevice);
    }
    #endregion

    public void Dispose()
    {
        // The timer is disposed before the handlers are detached and the sessions disposed, so no
        // periodic update fires into disposed sessions.
        _transceiverUpdateTimer?.Dispose();

        // Unsubscribe from events to prevent memory leaks
        _apiSession.StateChanged -= OnApiSessionStateChanged;
        _voiceSession.StateChanged -= OnVoiceSessionStateChanged;

        _audioManager.BackendsChanged -= OnBackendsChanged;
        _audioManager.CaptureDevicesChanged -= OnCaptureDevicesChanged;
        _audioManager.PlaybackDevicesChanged -= OnPlaybackDevicesChanged;

        _radioStack.VuLevelChanged -= OnVuLevelChanged;
        _radioStack.StationRxBegin -= OnStationRxBegin;
        _radioStack.StationRxEnd -= OnStationRxEnd;
        _radioStack.FrequencyRxBegin -= OnFrequencyRxBegin;
        _radioStack.FrequencyRxEnd -= OnFrequencyRxEnd;

        // Dispose core components
        _apiSession.Dispose();
        _voiceSession.Dispose();
        _audioManager.Dispose();

        _radioStack.Dispose();
    }
}
