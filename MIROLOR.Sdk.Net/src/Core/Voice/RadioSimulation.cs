/*
 * Simulates a set of radios for a voice client. Outgoing microphone frames are gain-scaled and
 * metered, then compressed by a sink and sent as UDP packets tagged with the transceivers of every
 * TX-enabled radio. Incoming "AR" packets are filtered per radio, buffered per callsign and mixed
 * into headset and speaker frames with distance-dependent noise, blocking tones and squelch
 * clicks. Radio configuration and RX/TX bookkeeping live in a dictionary guarded by the state
 * lock, while per-callsign streams live in two dictionaries guarded by the stream lock. Output
 * devices pull mixed frames through GetAudioFrame, which takes the state lock before the stream
 * lock, and two timers end stale receptions and drop idle streams.
 */
using System.Runtime.CompilerServices;
using MIROLOR.Sdk.Net.Core.Api.Models;
using MIROLOR.Sdk.Net.Core.Audio;
using MIROLOR.Sdk.Net.Core.Audio.Abstractions;
using MIROLOR.Sdk.Net.Core.Audio.Processing;
using MIROLOR.Sdk.Net.Core.Audio.Sources;
using MIROLOR.Sdk.Net.Core.Networking;
using MIROLOR.Sdk.Net.Core.Voice.Models;
using MIROLOR.Sdk.Net.Core.Voice.Protocol;
using MIROLOR.Sdk.Net.Domain.Audio;
using MIROLOR.Sdk.Net.Domain.Events;
using MIROLOR.Sdk.Net.Domain.Radio;
using MIROLOR.Sdk.Net.src.Core.Audio.Abstractions;
using Microsoft.Extensions.Logging;
using Nerdbank.MessagePack;

namespace MIROLOR.Sdk.Net.Core.Voice;

/// <summary>
/// Takes captured microphone frames as an ISampleSink and their encoded form as an
/// ICompressedFrameSink.
/// </summary>
internal class RadioSimulation : ISampleSink, ICompressedFrameSink, IDisposable
{
    /// <summary>
    /// Matched as case-insensitive suffixes by IsAtcCallsign, so "ABC_twr" and "ABC_TWR" both
    /// match.
    /// </summary>
    private static readonly string[] AtcCallsignSuffixes =
    [
        "_DEL", "_GND", "_TWR", "_APP", "_DEP", "_FSS", "_CTR", "_RMP", "_ATIS"
    ];

    private readonly ILogger? _logger;
    private readonly UdpChannel _udpChannel;

    /// <summary>
    /// Radio configuration and live reception state, keyed by radio id. Every read and write holds
    /// _stateLock, including the timer callback and the mixer.
    /// </summary>
    private readonly Dictionary<string, RadioState> _radioState = new();

    private readonly MessagePackSerializer _serializer;

    private readonly System.Threading.Timer _maintenanceTimer;
    private readonly System.Threading.Timer _voiceTimeoutTimer;
    private readonly VuMeter _vuMeter;
    private readonly TransceiverSourceMode _defaultTransceiverSourceMode;
    /// <summary>
    /// Guards the two incoming stream dictionaries. When both locks are needed, _stateLock is taken
    /// first. IsPacketListening releases it before ProcessRxPacket takes this one.
    /// </summary>
    private readonly Lock _streamLock = new();
    private readonly Lock _stateLock = new();

    private float[] _clickSound = [];
    private string _callsign = string.Empty;
    private double _clientLatitude;
    private double _clientLongitude;
    /// <summary>
    /// Heights start at 100 m until SetClientPosition is called, and they feed every transceiver
    /// derived from the client position.
    /// </summary>
    private double _clientHeightMsl = 100;
    private double _clientHeightAgl = 100;
    private float _inputGain = 1f;
    /// <summary>
    /// Written through Interlocked.Exchange and read without a lock by both the capture path and
    /// the mixer threads.
    /// </summary>
    private volatile bool _ptt;
    /// <summary>
    /// True while the last packet sent carried PTT. After release this keeps frames flowing to the
    /// encoder until a packet flagged LastPacket has gone out.
    /// </summary>
    private bool _lastFramePtt;
    private bool _radioEffectsEnabled = true;
    private AutoGainControlSettings _agcSettings = AutoGainControlSettings.Default;
    /// <summary>
    /// Advanced for every captured frame while idle and for every packet sent, always through
    /// Interlocked.
    /// </summary>
    private int _txSequence;

    /// <summary>
    /// Holds the gain-scaled copy of each 960-sample input frame so the caller's buffer is never
    /// written. It is reused on every call, so frames must be handled one at a time.
    /// </summary>
    private readonly float[] _inputScratchBuffer = new float[960]; // max single samples
    /// <summary>
    /// Maps each remote source to the frame pulled for it in this mix pass. Reference equality
    /// keeps distinct sources apart whatever their Equals does, and the arrays come from the
    /// matching buffer pool.
    /// </summary>
    private readonly Dictionary<RemoteVoiceSource, float[]> _headsetSampleCache = new(ReferenceEqualityComparer.Instance);
    private readonly Dictionary<RemoteVoiceSource, float[]> _speakerSampleCache = new(ReferenceEqualityComparer.Instance);
    /// <summary>
    /// Grows to the largest number of active sources seen in one pass and is reused every frame.
    /// </summary>
    private readonly List<float[]> _headsetStreamBufferPool = [];
    private readonly List<float[]> _speakerStreamBufferPool = [];
    private readonly string[] _headsetRadioSnapshotBuffer = new string[16];
    private readonly string[] _speakerRadioSnapshotBuffer = new string[16];
    /// <summary>
    /// Per-callsign stream metadata for each device. Both dictionaries get an entry per callsign so
    /// each device pulls its own copy of the audio.
    /// </summary>
    private readonly Dictionary<string, RadioCallsignMeta> _headsetIncomingStreams = new();
    private readonly Dictionary<string, RadioCallsignMeta> _speakerIncomingStreams = new();
    /// <summary>
    /// Last transceiver id set seen for each live "radioId:callsign" pair, used to spot
    /// cross-coupling changes. Guarded by _stateLock.
    /// </summary>
    private readonly Dictionary<string, HashSet<uint>> _activeCallsignTransceiverIds = new();
    /// <summary>
    /// Read on the headset mixer thread while the setter may run on another thread.
    /// </summary>
    private volatile bool _splitAudioChannels;
    private int _headsetStreamBufferPoolUsed;
    private int _speakerStreamBufferPoolUsed;
    private readonly VoiceCompressionSink _voiceSink;
    private readonly OutputDeviceState _headsetState;
    private readonly OutputDeviceState _speakerState;
    private readonly OutputAudioDevice _headsetDevice;
    private readonly OutputAudioDevice _speakerDevice;

    /// <summary>
    /// Output devices that pull mixed frames through GetAudioFrame, each with its own device flag.
    /// </summary>
    public ISampleSource SpeakerDevice => _speakerDevice;
    public ISampleSource HeadsetDevice => _headsetDevice;
    public event EventHandler<double>? VuLevelChanged;

    public event EventHandler<StationRxEventArgs>? StationRxBegin;
    public event EventHandler<StationRxEventArgs>? StationRxEnd;
    public event EventHandler<FrequencyRxEventArgs>? FrequencyRxBegin;
    public event EventHandler<FrequencyRxEventArgs>? FrequencyRxEnd;
    /// <summary>
    /// Next default sort order. It only advances when AddFrequency gets no explicit sortOrder, and
    /// Reset sets it back to zero.
    /// </summary>
    private int _nextRadioSortOrder;

    public RadioSimulation(UdpChannel updChannel, TransceiverSourceMode defaultTransceiverSourceMode = TransceiverSourceMode.DerivedFromClientPosition, ILogger? logger = null)
    {
        _logger = logger;
        _udpChannel = updChannel;
        _defaultTransceiverSourceMode = defaultTransceiverSourceMode;
        _serializer = new MessagePackSerializer();

        // The compression sink is given this instance, and VU meter level events are re-raised
        // with this object as the sender.
        _voiceSink = new VoiceCompressionSink(this);
        _vuMeter = new VuMeter(15, -40d, 0d);
        _vuMeter.VuLevelChanged += (_, level) => VuLevelChanged?.Invoke(this, level);

        // Every UDP DTO tagged "AR" is routed to HandleAudioRx from here on.
        _udpChannel.RegisterDtoHandler("AR", HandleAudioRx);

        _headsetDevice = new OutputAudioDevice(this, onHeadset: true);
        _speakerDevice = new OutputAudioDevice(this, onHeadset: false);
        _headsetState = new OutputDeviceState();
        _speakerState = new OutputDeviceState();

        // Due time zero, then every 30 s, drops streams idle for over 60 s, so an idle stream
        // lives between 60 and 90 s. The callback runs on a thread-pool thread, hence its lock.
        _maintenanceTimer =
            new System.Threading.Timer(MaintainIncomingStreams, null,
                0, 30000);

        // Every 2 s, ends receptions whose last accepted packet is over 2 s old, so end events
        // come 2 to 4 s after the last packet.
        _voiceTimeoutTimer =
            new System.Threading.Timer(MaintainVoiceTimeout, null,
                0, 2000);

        // If loading fails, the click stays an empty array.
        LoadClickSound();
    }

    public void SetClientPosition(double lat, double lon, double heightAgl, double heightMsl)
    {
        // Coordinates are copied under the state lock so a transceiver snapshot never mixes old
        // and new values of the four fields.
        using var _ = _stateLock.EnterScope();

        _clientLatitude = lat;
        _clientLongitude = lon;
        _clientHeightAgl = heightAgl;
        _clientHeightMsl = heightMsl;
    }

    public void AddFrequency(string radioId, uint frequency, PlaybackDeviceRoute playbackDeviceRoute,
        PlaybackChannel channel = PlaybackChannel.Both, int? sortOrder = null)
    {
        using var _ = _stateLock.EnterScope();

        // A second call with an existing radio id is ignored entirely, including its new frequency
        // and route. RemoveFrequency must come first to change them.
        if (IsRadioActive(radioId))
            return;

        _radioState[radioId] = new RadioState
        {
            SortOrder = sortOrder ?? _nextRadioSortOrder++,
            Frequency = frequency,
            TransceiverSourceMode = _defaultTransceiverSourceMode,
            PlaybackOutputs =
            [
                new RadioPlaybackOutputState
                {
                    PlaybackDeviceRoute = playbackDeviceRoute,
                    Channel             = channel,
                }
            ],
            RxEnabled = true,
            TxEnabled = true,
            RadioEffectsEnabled = _radioEffectsEnabled,
        };

        _logger?.LogInformation(
            "AddFrequency Radio={Radio} Frequency={Frequency} PlaybackDeviceRoute={PlaybackDeviceRoute}",
            radioId, frequency, playbackDeviceRoute);
    }

    public void SetPlaybackOutputs(string radioId, IReadOnlyList<PlaybackOutputConfiguration> playbackOutputs)
    {
        using var _ = _stateLock.EnterScope();

        SetPlaybackOutputsInternal(radioId, playbackOutputs);
    }

    public bool IsFrequencyActive(uint frequency)
    {
        using var _ = _stateLock.EnterScope();

        // True when any configured radio tunes this frequency, whatever its RX/TX flags.
        return GetMatchingRadioEntries(frequency).Any();
    }

    public void RemoveFrequency(string radioId)
    {
        using var _ = _stateLock.EnterScope();

        RemoveFrequencyInternal(radioId);
    }

    public void SetPtt(bool pressed)
    {
        // Interlocked write so the capture and mixing threads see the new PTT state at once.
        Interlocked.Exchange(ref _ptt, pressed);

        _logger?.LogInformation("SetPtt: {Pressed}", pressed);
    }

    public void SetOutputGain(string radioId, float gain)
    {
        using var _ = _stateLock.EnterScope();

        if (!_radioState.TryGetValue(radioId, out var radio))
            return;

        // Every playback output of the radio gets the same gain; per-output gains are set through
        // SetPlaybackOutputs.
        foreach (var output in radio.PlaybackOutputs)
            output.Gain = gain;

        _logger?.LogInformation("SetOutputGain: Radio={Radio} Gain={Gain}", radioId, gain);
    }

    public void SetInputGain(float gain)
    {
        // Negative gains clamp to 0 (mute). There is no upper bound, since PutAudioFrame clamps
        // each scaled sample to [-1, 1].
        _inputGain = Math.Max(0f, gain);

        _logger?.LogInformation("SetInputGain: Gain={Gain}", gain);
    }

    public void SetCallsign(string callsign)
    {
        // Read when packets are built and when incoming packets are checked for the client's own
        // callsign (case-insensitive).
        _callsign = callsign;

        _logger?.LogInformation("SetCallsign: {Callsign}", callsign);
    }

    public void SetEnableRadioEffects(bool enable)
    {
        using var _ = _stateLock.EnterScope();
        // This is also the default for radios added later. Distortion buffers are cleared so state
        // from the previous mode doesn't carry into the next frame.
        _radioEffectsEnabled = enable;
        foreach (var radio in _radioState.Values)
        {
            radio.RadioEffectsEnabled = enable;
            radio.HeadsetFxState.Distort.ClearBuffers();
            radio.SpeakerFxState.Distort.ClearBuffers();
        }

        _logger?.LogInformation("SetEnableRadioEffects: {Enabled}", enable);
    }

    public void SetAgcSettings(AutoGainControlSettings settings)
    {
        using (_streamLock.EnterScope())
        {
            // Stored for streams that ProcessRxPacket creates later, and pushed to every existing
            // stream on both devices.
            _agcSettings = settings;
            foreach (var meta in _headsetIncomingStreams.Values)
            {
                meta.Source.UpdateAgcSettings(settings);
            }
            foreach (var meta in _speakerIncomingStreams.Values)
            {
                meta.Source.UpdateAgcSettings(settings);
            }
        }

        _logger?.LogInformation("SetAgcSettings: Enabled={Enabled} Target={Target}dBFS MaxBoost={MaxBoost}dB",
            settings.Enabled, settings.TargetDbFs, settings.MaxBoostDb);
    }

    public void SetEnableIncomingAgc(bool enable)
    {
        // Copies the stored settings with only Enabled changed, so the target and boost stay as
        // last set.
        SetAgcSettings(_agcSettings with { Enabled = enable });
    }

    public void SetEnableHfSquelch(bool enable)
    {
        using var _ = _stateLock.EnterScope();
        // Only radios already configured are changed; radios added later are not touched by this
        // call.
        foreach (var radio in _radioState.Values)
        {
            radio.HfSquelchEnabled = enable;
        }

        _logger?.LogInformation("SetEnableHfSquelch: {Enabled}", enable);
    }

    public void SetSplitAudioChannels(bool enable)
    {
        // Only the headset honours this, and only when its output buffer holds at least 1920
        // samples.
        _splitAudioChannels = enable;

        _logger?.LogInformation("SetSplitAudioChannels: {Enabled}", enable);
    }

    public void SetTx(string radioId, bool tx)
    {
        using var _ = _stateLock.EnterScope();

        if (!_radioState.TryGetValue(radioId, out var radio))
        {
            _logger?.LogWarning("SetTx failed, radio inactive: {Radio}", radioId);
            return;
        }

        // Takes effect on the next packet built and on the next transceiver and cross-couple DTOs.
        radio.TxEnabled = tx;

        _logger?.LogInformation("SetTx: Radio={Radio} Frequency={Frequency} Enabled={tx}",
            radioId, radio.Frequency, tx);
    }

    public void SetRx(string radioId, bool rx)
    {
        using var _ = _stateLock.EnterScope();

        if (!_radioState.TryGetValue(radioId, out var radio))
        {
            _logger?.LogWarning("SetRx failed, radio inactive: {Radio}", radioId);
            return;
        }

        // Turning RX off ends reception at once: one FrequencyRxEnd fires, then a StationRxEnd
        // with an empty id list for each live callsign. The live set and voice time are cleared so
        // the timeout won't fire a second end.
        if (!rx)
        {
            FrequencyRxEnd?.Invoke(this, new FrequencyRxEventArgs(radio.Frequency));
            foreach (var callsign in radio.LiveTransmittingCallsigns)
            {
                StationRxEnd?.Invoke(this, new StationRxEventArgs(radio.Frequency, callsign, []));
            }
            radio.LiveTransmittingCallsigns.Clear();
            radio.LastVoiceTime = 0;
        }

        radio.RxEnabled = rx;

        _logger?.LogInformation("SetRx: Radio={Radio} Frequency={Frequency} Enabled={rx}",
            radioId, radio.Frequency, rx);
    }

    public List<Transceiver> MakeTransceiverDto()
    {
        using var _ = _stateLock.EnterScope();

        // The predicate only decides which entries appear. Ids are numbered across all radios
        // first, so they match those in TX packets.
        return BuildTransceiverSnapshot(radio => radio.RxEnabled || radio.TxEnabled)
            .Select(x => x.Transceiver)
            .ToList();
    }

    /// <summary>
    /// Groups only radios that have RX and TX both on and at least one RX transceiver.
    /// CrossCoupleAcross wins over CrossCouple: all such radios share group 0, which goes first
    /// only if it has members. Each CrossCouple radio gets its own group, numbered from 1. Example:
    /// R1 across with R2 and R3 coupled gives [0:{R1}, 1:{R2}, 2:{R3}]; without R1 the result is
    /// [1:{R2}, 2:{R3}].
    /// </summary>
    public List<CrossCoupleGroup> MakeCrossCoupleGroupDto()
    {
        using var _ = _stateLock.EnterScope();

        List<CrossCoupleGroup> crossCoupleGroups = [];
        CrossCoupleGroup crossCoupleAll = new()
        {
            Id = 0,
            TransceiverIds = [],
        };

        uint crossCoupleGroupId = 1;
        var transceiversByRadio = BuildTransceiverSnapshot(radio => radio.RxEnabled)
            .GroupBy(x => x.Radio)
            .ToDictionary(group => group.Key, group => group.Select(x => x.Transceiver).ToList());

        foreach (var (_, radio) in _radioState)
        {
            if (!radio.CrossCouple && !radio.CrossCoupleAcross)
                continue;
            if (!(radio.TxEnabled && radio.RxEnabled))
                continue;
            if (!transceiversByRadio.TryGetValue(radio, out var radioTransceivers) || radioTransceivers.Count == 0)
                continue;

            if (radio.CrossCoupleAcross)
            {
                foreach (var transceiver in radioTransceivers)
                {
                    crossCoupleAll.TransceiverIds.Add(transceiver.Id);
                }
            }
            else if (radio.CrossCouple)
            {
                var group = new CrossCoupleGroup
                {
                    Id = crossCoupleGroupId,
                    TransceiverIds = []
                };
                foreach (var transceiver in radioTransceivers)
                {
                    group.TransceiverIds.Add(transceiver.Id);
                }
                crossCoupleGroups.Add(group);
                crossCoupleGroupId++;
            }
        }

        if (crossCoupleAll.TransceiverIds.Count > 0)
            crossCoupleGroups.Insert(0, crossCoupleAll);

        return crossCoupleGroups;
    }

    public void Reset()
    {
        // The locks are taken one after another and never nested, so this can't deadlock with the
        // mixer's state-then-stream order.
        using (_streamLock.EnterScope())
        {
            _headsetIncomingStreams.Clear();
            _speakerIncomingStreams.Clear();
        }

        using (_stateLock.EnterScope())
        {
            _radioState.Clear();
            _activeCallsignTransceiverIds.Clear();
            _nextRadioSortOrder = 0;
        }

        // The sequence restarts at zero and PTT is released. Sample caches and buffer pools are
        // kept.
        Interlocked.Exchange(ref _txSequence, 0);
        Interlocked.Exchange(ref _ptt, false);
        _lastFramePtt = false;
        _voiceSink.Reset();
    }

    public void PutAudioFrame(ReadOnlySpan<float> bufferIn)
    {
        // bufferIn must hold at least 960 samples, or indexing throws. Each sample is scaled by
        // the input gain and clamped: 0.6 at gain 2 gives 1.2, which is stored as 1.0.
        const int frameLength = 960;

        // bufferIn is borrowed from the shared audio engine scratch; never mutate it in place. No aliasing is performed.
        var scaled = _inputScratchBuffer.AsSpan(0, frameLength);
        for (int i = 0; i < frameLength; i++)
        {
            float val = bufferIn[i] * _inputGain;
            scaled[i] = Math.Clamp(val, -1f, 1f);
        }
        // The VU meter sees every frame, PTT or not, so the level display keeps working while
        // idle.
        _vuMeter.AddSamples(scaled);

        // Frames reach the encoder while PTT is held, and after release until a packet flagged
        // LastPacket has been sent, because ProcessCompressedFrame copies PTT into _lastFramePtt.
        if (!_ptt && !_lastFramePtt)
        {
            // Not PTT state, simulate an increase of txSequence so when we do get a PTT state, the server ignores the old stuff.
            Interlocked.Increment(ref _txSequence);
            return;
        }

        _voiceSink.PutAudioFrame(scaled);
    }

    /// <summary>
    /// Sends one packet per compressed frame to the current transceivers of every TX-enabled radio,
    /// with ids matching MakeTransceiverDto. Nothing is sent while the channel is closed or no
    /// radio has TX on.
    /// </summary>
    public void ProcessCompressedFrame(ReadOnlySpan<byte> compressedData)
    {
        if (!_udpChannel.IsOpen)
            return;

        using var _ = _stateLock.EnterScope();

        if (_radioState.Count == 0)
            return;

        var txSnapshot = BuildTransceiverSnapshot(radio => radio.TxEnabled);
        if (txSnapshot.Count == 0)
            return;

        var audioPacket = new AudioTxOnTransceivers
        {
            Callsign = _callsign,
            LastPacket = !_ptt,
            SequenceCounter = Interlocked.Increment(ref _txSequence)
        };
        // A false value here stops PutAudioFrame from feeding the encoder on the next idle frame.
        _lastFramePtt = _ptt;

        foreach (var (_, transceiver) in txSnapshot)
        {
            audioPacket.Transceivers.Add(new TxTransceiver(transceiver.Id));
        }

        // Audio holds exactly the frame's bytes; any trailing bytes would corrupt the Opus frame at
        // the receiver.
        audioPacket.Audio = compressedData.ToArray();
        _udpChannel.SendDto(audioPacket);
    }

    /// <summary>
    /// Every radio with RX or TX on gets ids in sort order before the predicate filters, so all
    /// filtered snapshots share one numbering. Example: A (derived) and B (two stored transceivers)
    /// give A:0, B:1, B:2, and a TX-only filter that drops A still yields ids 1 and 2. A derived
    /// radio gets one transceiver at the client position; a radio with no stored transceivers
    /// contributes none.
    /// </summary>
    private List<(RadioState Radio, Transceiver Transceiver)> BuildTransceiverSnapshot(Func<RadioState, bool> includeRadio)
    {
        List<(RadioState Radio, Transceiver Transceiver)> snapshot = [];
        uint nextTransceiverId = 0;

        foreach (var (_, radio) in GetOrderedRadioEntries())
        {
            if (!radio.RxEnabled && !radio.TxEnabled)
                continue;

            if (radio.TransceiverSourceMode == TransceiverSourceMode.DerivedFromClientPosition)
            {
                snapshot.Add((
                    radio,
                    new Transceiver
                    {
                        Id = nextTransceiverId++,
                        Frequency = radio.Frequency,
                        LatDeg = _clientLatitude,
                        LonDeg = _clientLongitude,
                        HeightAglM = _clientHeightAgl,
                        HeightMslM = _clientHeightMsl,
                    }));

                continue;
            }

            if (radio.Transceivers.Count == 0)
                continue;

            foreach (var transceiver in radio.Transceivers)
            {
                // The assigned id is written back into the radio's stored transceiver so it
                // carries the same id as the DTO.
                transceiver.Id = nextTransceiverId;
                snapshot.Add((
                    radio,
                    new Transceiver
                    {
                        Id = nextTransceiverId++,
                        Frequency = transceiver.Frequency,
                        LatDeg = transceiver.LatDeg,
                        LonDeg = transceiver.LonDeg,
                        HeightAglM = transceiver.HeightAglM,
                        HeightMslM = transceiver.HeightMslM,
                    }));
            }
        }

        return snapshot.Where(x => includeRadio(x.Radio)).ToList();
    }

    private IEnumerable<KeyValuePair<string, RadioState>> GetOrderedRadioEntries()
    {
        // Sorts by sort order first, then by ordinal radio id, so radios with equal sort orders
        // still come out in a stable order.
        return _radioState
            .OrderBy(kv => kv.Value.SortOrder)
            .ThenBy(kv => kv.Key, StringComparer.Ordinal);
    }

    private void MaintainVoiceTimeout(object? state)
    {
        // Holds the state lock so this timer callback can't interleave with the mixer or the
        // packet filter.
        using var _ = _stateLock.EnterScope();

        foreach (var (radioId, radio) in _radioState)
        {

            // Only radios that have accepted a packet have a non-zero time. Example: last packet
            // at 10 000 ms and a check at 12 500 ms gives 2500 > 2000, so reception ends.
            if (radio.LastVoiceTime != 0 && DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - radio.LastVoiceTime > 2000)
            {
                // 2.0 seconds timeout
                radio.LastVoiceTime = 0;
                foreach (var callsign in radio.LiveTransmittingCallsigns)
                {
                    uint freq = radio.Frequency;
                    StationRxEnd?.Invoke(this, new StationRxEventArgs(freq, callsign, []));
                    _logger?.LogDebug("StationRxEnd Timeout: Frequency={Frequency} Callsign={Callsign}", freq, callsign);
                    // Drops the transceiver-set record so the next packet from this callsign
                    // starts with a fresh StationRxBegin.
                    _activeCallsignTransceiverIds.Remove(radioId + ":" + callsign);
                }
                radio.LiveTransmittingCallsigns.Clear();
                // Fires whenever the voice time had been set, even if no callsign was live.
                FrequencyRxEnd?.Invoke(this, new FrequencyRxEventArgs(radio.Frequency));
                _logger?.LogDebug("FrequencyRxEnd Timeout: Frequency={Frequency}", radio.Frequency);
            }
        }
    }

    /// <summary>
    /// Removes by age only. Each device's entry for a callsign is judged by its own source's
    /// activity time.
    /// </summary>
    private void MaintainIncomingStreams(object? state)
    {
        using var _ = _streamLock.EnterScope();

        var toRemoveHeadset = new List<string>();
        var toRemoveSpeaker = new List<string>();
        long nowMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        foreach (var kvp in _headsetIncomingStreams)
        {
            if (nowMs - kvp.Value.Source.LastActivityTime > 60000) // 60 seconds timeout
                toRemoveHeadset.Add(kvp.Key);
        }

        foreach (var kvp in _speakerIncomingStreams)
        {
            if (nowMs - kvp.Value.Source.LastActivityTime > 60000)
                toRemoveSpeaker.Add(kvp.Key);
        }

        // Keys are gathered first because a dictionary can't be changed while it is being
        // enumerated.
        foreach (var key in toRemoveHeadset)
        {
            _headsetIncomingStreams.Remove(key);
        }
        foreach (var key in toRemoveSpeaker)
        {
            _speakerIncomingStreams.Remove(key);
        }
    }

    /// <summary>
    /// The mixer's entry point, called by the output device for each 960-sample frame. Every remote
    /// voice source of the device is pulled once into the sample cache, each radio then mixes its
    /// share, and the result is written mono, or as interleaved left/right pairs (1920 samples)
    /// when the headset's channels are split.
    /// </summary>
    internal void GetAudioFrame(Span<float> bufferOut, bool onHeadset)
    {
        const int frameLength = 960;
        var state = onHeadset ? _headsetState : _speakerState;
        var sampleCache = onHeadset ? _headsetSampleCache : _speakerSampleCache;
        var bufferPool = onHeadset ? _headsetStreamBufferPool : _speakerStreamBufferPool;
        var hfNoiseAddedThisFrame = false;

        // All three mixes are cleared before any radio adds to them, since ProcessRadio only ever
        // adds.
        state.MixingBuffer.AsSpan().Clear();
        state.LeftMixingBuffer.AsSpan().Clear();
        state.RightMixingBuffer.AsSpan().Clear();

        // The state lock is taken before the stream lock, the same order as the RX path, which
        // releases the state lock before it takes the stream lock.
        using (_stateLock.EnterScope())
        using (_streamLock.EnterScope())
        {
            sampleCache.Clear();
            var used = 0;
            // Each active source is pulled exactly once per device frame, so radios sharing a
            // frequency read the same samples instead of draining the source twice.
            foreach (var meta in (onHeadset ? _headsetIncomingStreams : _speakerIncomingStreams).Values)
            {
                if (!meta.Source.IsActive)
                    continue;
                // The pool only grows when this frame has more active sources than any frame
                // before. A source that doesn't return Ok keeps its pool slot but gets no cache
                // entry, so ProcessRadio skips it.
                if (used == bufferPool.Count)
                    bufferPool.Add(new float[frameLength]);
                var samples = bufferPool[used++];
                if (meta.Source.GetAudioFrame(samples) == SourceStatus.Ok)
                    sampleCache[meta.Source] = samples;
            }

            // Radios are mixed in sort order, and that order decides which idle HF radio gets the
            // shared background noise.
            foreach (var (radioId, _) in GetOrderedRadioEntries())
            {
                ProcessRadio(sampleCache, radioId, onHeadset, ref hfNoiseAddedThisFrame);
            }
        }

        // Split mode interleaves left and right, with the centre mix on both sides. Example:
        // centre 0.2, left 0.1 and right 0 give L 0.3 and R 0.2.
        if (onHeadset && _splitAudioChannels && bufferOut.Length >= 2 * frameLength)
        {
            for (int i = 0; i < frameLength; i++)
            {
                bufferOut[2 * i] = state.MixingBuffer[i] + state.LeftMixingBuffer[i];
                bufferOut[2 * i + 1] = state.MixingBuffer[i] + state.RightMixingBuffer[i];
            }
            return;
        }

        // Otherwise the three mixes are summed to mono, and at most 960 samples are written even
        // if bufferOut is longer.
        for (int i = 0; i < frameLength && i < bufferOut.Length; i++)
        {
            bufferOut[i] = state.MixingBuffer[i] + state.LeftMixingBuffer[i] + state.RightMixingBuffer[i];
        }
    }

    /// <summary>
    /// Adds one frame of an effect to the radio's channel buffer at the given gain. It returns
    /// false only when the effect exists, the gain is positive and the frame isn't Ok. A null
    /// effect or zero gain counts as success and mixes nothing.
    /// </summary>
    private bool MixEffect(ISampleSource? effect, float gain , OutputDeviceState state)
    {
        if (effect != null && gain > 0f)
        {
            if (effect.GetAudioFrame(state.FetchBuffer) != SourceStatus.Ok)
                return false;

            MixBuffers(state.ChannelBuffer, state.FetchBuffer, gain);
        }

        return true;
    }

    /// <summary>
    /// Always processes exactly 960 samples, so both spans must be at least that long. Example:
    /// destination 0.2, source 0.5 and gain 0.35 give 0.375.
    /// </summary>
    private static void MixBuffers(Span<float> srcDst, ReadOnlySpan<float> src2, float src2Gain = 1f)
    {
        const int frameLength = 960;

        for (int i = 0; i < frameLength; i++)
        {
            float s2 = src2[i];

            // Mix float
            srcDst[i] += src2Gain * s2;
        }
    }

    /// <summary>
    /// tanh keeps each radio's samples inside (-1, 1): 0.1 gives about 0.0997, 1.0 about 0.762 and
    /// 3.0 about 0.995.
    /// </summary>
    private static float SoftClipSample(float sample)
    {
        return MathF.Tanh(sample);
    }

    /// <summary>
    /// Frequency is in Hz: 8 891 000 is HF, 118 000 000 is not, and 0 is excluded.
    /// </summary>
    private static bool FreqIsHf(uint freq) => freq is > 0 and < 30_000_000;

    private static bool IsAtcCallsign(string callsign)
    {
        foreach (var suffix in AtcCallsignSuffixes)
        {
            if (callsign.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    /// <summary>
    /// Mixes one radio into the device's left, right or centre mix. Noise and distortion follow the
    /// best distance ratio of the sources on frequency. Tones and clicks mark blocked transmissions
    /// and squelch closing. Per-side receive counts drive the FrequencyRxBegin and FrequencyRxEnd
    /// edges.
    /// </summary>
    private void ProcessRadio(Dictionary<RemoteVoiceSource, float[]> sampleCache, string radioId, bool onHeadset, ref bool hfNoiseAddedThisFrame)
    {
        const int frameLength = 960;
        if (!_radioState.TryGetValue(radioId, out var radioState))
            return;

        // Only outputs with RX on and routed to this device count. With none, the radio adds
        // nothing and its edge events for this device are skipped.
        var playbackOutputs = radioState.PlaybackOutputs
            .Where(output => output.RxEnabled && RouteIncludesDevice(output.PlaybackDeviceRoute, onHeadset))
            .ToList();
        if (playbackOutputs.Count == 0)
            return;

        bool suppressClick = false;

        // Get device specific fields
        var state = onHeadset ? _headsetState : _speakerState;

        // Clear current mixing position for this radio
        var currentDeviceBuffer = state.ChannelBuffer.AsSpan(0, frameLength);
        currentDeviceBuffer.Clear();

        // PTT behavior
        if (_ptt && radioState.TxEnabled)
        {
            ResetRadioFx(radioState, true);
            suppressClick = true;
        }

        // Neutral values, used when effects are off or no source is on frequency.
        float noizGainMultiplier = 1f;
        float noizAddGain = 0f;

        int transmittingCallsignCount = 0;

        bool isHf = FreqIsHf(radioState.Frequency);
        bool sourceRxOnFreq;

        var rawMixArray = state.RawMixBuffer.AsSpan(0, frameLength);
        rawMixArray.Clear();

        // Handle splitting sample cache
        var fxState = onHeadset ? radioState.HeadsetFxState : radioState.SpeakerFxState;
        bool lastPlaybackActiveOnSide = (onHeadset ? radioState.HeadsetLastRxCount : radioState.SpeakerLastRxCount) > 0;
        var incomingStreams = onHeadset ? _headsetIncomingStreams : _speakerIncomingStreams;
        bool anyAtcTransmitting = false;

        // Single pass: get audio, compute distance/receive, accumulate into per-device mix,
        // and collect metadata for multi-transmitter effect detection.
        foreach (var (callsign, meta) in incomingStreams)
        {
            var source = meta.Source;
            if (!source.IsActive || !sampleCache.ContainsKey(source))
                continue;

            sourceRxOnFreq = false;
            RxTransceiver? bestTransceiver = null;
            // A source may reach several transceivers. Only those on this radio's frequency count,
            // and the one with the highest DistanceRatio is used.
            foreach (var voiceTransceiver in meta.Transceivers)
            {
                if (voiceTransceiver.Frequency == radioState.Frequency)
                {
                    sourceRxOnFreq = true;
                    if (bestTransceiver == null || voiceTransceiver.DistanceRatio > bestTransceiver.DistanceRatio)
                        bestTransceiver = voiceTransceiver;
                }
            }

            // These values are overwritten for each matching source, so after the loop they hold
            // those of the last matching source visited.
            if (sourceRxOnFreq && bestTransceiver != null && radioState.RadioEffectsEnabled)
            {
                float distRatio = (float)bestTransceiver.DistanceRatio;
                if (isHf)
                {
                    if (radioState.HfSquelchEnabled)
                    {
                        // HF with squelch: no added noise, and the level scales with distance.
                        // Example: ratio 0.5 gives 0.5^1.15 ≈ 0.451 and a multiplier of 0.65 +
                        // 0.35 × 0.451 ≈ 0.808.
                        noizGainMultiplier = 0.65f + 0.35f * (float)Math.Pow(distRatio, 1.15f);
                        noizAddGain = 0f;
                    }
                    else
                    {
                        // HF without squelch. Example: ratio 0.5 gives a multiplier of 0.925 and
                        // noise of 0.15 + 0.50 × 0.5^1.2 ≈ 0.368; ratio 1 gives 1.0 and 0.15.
                        noizGainMultiplier = 0.85f + 0.15f * distRatio;
                        float gainNoiseDist = (float)Math.Pow(1f - distRatio, 1.2);
                        noizAddGain = 0.15f + 0.50f * gainNoiseDist;
                    }
                }
                else
                {
                    // VHF behavior
                    float distRatioPow = (float)Math.Pow(distRatio, 1.4);
                    // Example: ratio 0.5 gives 0.5^1.4 ≈ 0.379, a multiplier of about 0.596 and
                    // noise of 0.015 + 0.5^2.3 × 0.785 ≈ 0.174. Ratio 1 gives 1.0 and 0.015; ratio
                    // 0 gives 0.35 and 0.80.
                    noizGainMultiplier = 0.35f + 0.65f * distRatioPow;

                    float noiseBase = 0.015f; // Baseline low-noise
                    float noiseFarDist = (float)Math.Pow(1f - distRatio, 2.3) * 0.785f;
                    noizAddGain = noiseBase + noiseFarDist;

                    // VHF squelch breaking (optional, mild random noise)
                    if (distRatio >= 0.3f && distRatio <= 0.5f)
                    {
                        float breakSquelch = fxState.Distort.NextNormalizedFloat() * 0.08f;
                        // Only ratios in [0.3, 0.5] get the random extra, and the total noise is
                        // capped at 0.8.
                        noizAddGain = MathF.Min(0.8f, noizAddGain + breakSquelch);
                    }
                }
            }

            if (sourceRxOnFreq)
            {
                if (!IsAtcCallsign(callsign))
                    anyAtcTransmitting = true;

                // Voice is summed into the radio's raw mix at unit gain, and skipped under PTT.
                if (!suppressClick && sampleCache.TryGetValue(source, out var voiceSamples))
                {
                    MixBuffers(rawMixArray, voiceSamples);
                }

                // Every source on frequency counts, even under PTT, so the block tone and the edge
                // logic still see it.
                transmittingCallsignCount++;
            }
        }

        // Edge-detect FrequencyRxBegin: fire only when 0→more transmitters
        if (transmittingCallsignCount > 0 && !lastPlaybackActiveOnSide && !suppressClick)
            FrequencyRxBegin?.Invoke(this, new FrequencyRxEventArgs(radioState.Frequency));

        // Copy raw mix into mixing buffers (OutputAudioDevice already cleared).
        currentDeviceBuffer = state.ChannelBuffer.AsSpan(0, frameLength);
        currentDeviceBuffer.Clear();

        // Under PTT the channel buffer gets no voice, and nothing from it reaches the outputs
        // either. Edge counts are kept per device side, so headset and speaker each fire their own
        // FrequencyRxBegin.
        if (!suppressClick)
            MixBuffers(currentDeviceBuffer, rawMixArray);

        // Per-device effects and mixing
        if (transmittingCallsignCount > 0)
        {
            // Multi-transmitter: fire radio block effect and process through radio filters
            if (radioState.RadioEffectsEnabled)
            {
                if (anyAtcTransmitting)
                    MixEffect(fxState.AcBusTone, 0.003f, state);
                // Applies the level multiplier and additive noise computed above to the whole
                // radio mix.
                fxState.Distort.Process(currentDeviceBuffer, noizGainMultiplier, noizAddGain);
            }
            // Two or more sources on frequency at once mix the block tone at 0.35, whether or not
            // effects are enabled.
            if (transmittingCallsignCount > 1)
                MixEffect(fxState.BlockTone, 0.35f, state);
        }
        else
        {
            // The flag is shared across radios through the ref, so only the first idle HF radio in
            // sort order adds background noise per device frame. With HF squelch on, that noise
            // gain is 0 but the flag is still set.
            if (isHf && radioState.RadioEffectsEnabled && radioState.RxEnabled && !hfNoiseAddedThisFrame)
            {
                // No active HF transmitters: use reduced noise when HF squelch is on, full noise when off
                if (!radioState.HfSquelchEnabled)
                    noizAddGain = 0.18f;
                else
                    noizAddGain = 0.0f;
                fxState.Distort.Process(currentDeviceBuffer, 1, noizAddGain);
                hfNoiseAddedThisFrame = true;
            }

            // No active transmitters: clear shared HF state
            ResetRadioFx(fxState, true);

            // Only trigger click when the previous side had a transmitter
            if ((onHeadset ? radioState.HeadsetLastRxCount : radioState.SpeakerLastRxCount) > 0)
                fxState.Click = new RecordedSampleSource(_clickSound, loop: false);
        }

        // Update per-device state
        if (onHeadset)
            radioState.HeadsetLastRxCount = transmittingCallsignCount;
        else
            radioState.SpeakerLastRxCount = transmittingCallsignCount;

        // Mix persistent effects
        // Mix click sound
        if (!MixEffect(fxState.Click, 0.65f, state))
            fxState.Click?.Reset();

        // Soft clipping runs after voice, noise, tones and click are summed, so the radio's
        // contribution stays bounded before the output gains. When this side goes from receiving
        // to idle, a fresh non-looping click is created and mixed at 0.65. When it can't supply a
        // frame, it is reset.
        for (int i = 0; i < currentDeviceBuffer.Length; i++)
        {
            currentDeviceBuffer[i] = SoftClipSample(currentDeviceBuffer[i]);
        }

        // Mix to output
        if (!suppressClick)
        {
            foreach (var output in playbackOutputs)
            {
                // Output gain is boosted by 1.15, so at gain 1 a clipped peak near 1 becomes about
                // 1.15 in the device mix.
                float gain = output.Gain * 1.15f;

                // Left and Right outputs feed the side mixes. Both and any other value go to the
                // centre mix, which reaches both ears in split mode and is summed to mono
                // otherwise.
                switch (output.Channel)
                {
                    case PlaybackChannel.Left:
                        MixBuffers(state.LeftMixingBuffer, currentDeviceBuffer, gain);
                        break;
                    case PlaybackChannel.Right:
                        MixBuffers(state.RightMixingBuffer, currentDeviceBuffer, gain);
                        break;
                    default:
                        MixBuffers(state.MixingBuffer, currentDeviceBuffer, gain);
                        break;
                }
            }
        }

        // Edge-detect FrequencyRxEnd: fire only when 1→0 transmitters
        if (transmittingCallsignCount == 0 && lastPlaybackActiveOnSide)
        {
            // Fire StationRxEnd for each per-callsign active transmitter before FrequencyRxEnd
            foreach (var callsign in radioState.LiveTransmittingCallsigns)
            {
                // The forced end uses an empty id list and clears the live set and voice time. The
                // 2 s timeout then won't fire a second end, and the next packet from a callsign
                // fires StationRxBegin again.
                StationRxEnd?.Invoke(this, new StationRxEventArgs(radioState.Frequency, callsign, []));
                _logger?.LogDebug("StationRxEnd Forced: Frequency={Frequency} Callsign={Callsign}", radioState.Frequency, callsign);
            }
            radioState.LiveTransmittingCallsigns.Clear();
            FrequencyRxEnd?.Invoke(this, new FrequencyRxEventArgs(radioState.Frequency));
            radioState.LastVoiceTime = 0;
            _logger?.LogDebug("FrequencyRxEnd: Radio={Radio} Frequency={Frequency}", radioId, radioState.Frequency);
        }
    }

    /// <summary>
    /// Looks up the radio and resets it; an unknown id does nothing.
    /// </summary>
    private void ResetRadioFx(string radioId, bool suppressClick = false)
    {
        if (_radioState.TryGetValue(radioId, out var radioState))
        {
            ResetRadioFx(radioState, suppressClick);
        }
    }

    /// <summary>
    /// With suppressClick false, clicks are reset too and both receive counts drop to zero, so no
    /// squelch click follows the next idle frame.
    /// </summary>
    private static void ResetRadioFx(RadioState radioState, bool suppressClick = false)
    {
        ResetRadioFx(radioState.HeadsetFxState, suppressClick);
        ResetRadioFx(radioState.SpeakerFxState, suppressClick);

        if (!suppressClick)
        {
            // Any legacy shared state reset
            radioState.HeadsetLastRxCount = 0;
            radioState.SpeakerLastRxCount = 0;
        }
    }

    /// <summary>
    /// Tones and distortion are always reset, but the click only when suppressClick is false, so a
    /// click already playing survives a PTT reset.
    /// </summary>
    private static void ResetRadioFx(RadioOutputFxState fxState, bool suppressClick)
    {
        // If this was just added due to matched audio (not squelch), don't suppress
        if (!suppressClick)
        {
            fxState.Click?.Reset();
        }
        fxState.BlockTone.Reset();
        fxState.AcBusTone.Reset();
        fxState.Distort.ClearBuffers();
    }

    /// <summary>
    /// Deserialization errors are logged and swallowed here, and a null result is ignored.
    /// </summary>
    private void HandleAudioRx(ReadOnlyMemory<byte> memory)
    {
        try
        {
            var dto = _serializer.Deserialize<AudioRxDto>(memory);
            if (dto != null)
            {
                ProcessRxPacket(dto);
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error deserializing AudioRX packet");
        }
    }

    /// <summary>
    /// Audio is buffered only when at least one radio accepted the packet. Each device gets its own
    /// meta and a separate append, so each device's mixer drains its own copy.
    /// </summary>
    private void ProcessRxPacket(AudioRxDto dto)
    {
        if (!IsPacketListening(dto))
            return;

        using var _ = _streamLock.EnterScope();

        if (!_headsetIncomingStreams.TryGetValue(dto.Callsign, out var headsetMeta))
        {
            // New streams take the AGC settings current at creation; SetAgcSettings updates
            // existing ones.
            headsetMeta = new RadioCallsignMeta(_logger, _agcSettings);
            _headsetIncomingStreams[dto.Callsign] = headsetMeta;
        }
        if (!_speakerIncomingStreams.TryGetValue(dto.Callsign, out var speakerMeta))
        {
            speakerMeta = new RadioCallsignMeta(_logger, _agcSettings);
            _speakerIncomingStreams[dto.Callsign] = speakerMeta;
        }

        headsetMeta.Source.AppendAudioDto(dto);
        // The transceiver list is replaced with a copy on every packet, so ProcessRadio sees the
        // latest distance ratios.
        headsetMeta.Transceivers = [.. dto.Transceivers];
        speakerMeta.Source.AppendAudioDto(dto);
        speakerMeta.Transceivers = [.. dto.Transceivers];
    }

    /// <summary>
    /// Besides deciding whether the packet is heard, this updates per-radio reception state and
    /// fires the Station events. Example: a packet from "X" matching radio A (RX on) and radio B
    /// (RX off) marks only A live and returns true.
    /// </summary>
    private bool IsPacketListening(AudioRxDto pkt)
    {
        using var _ = _stateLock.EnterScope();

        bool anyActive = false;
        var currentTransceiverIds = pkt.Transceivers.Select(t => t.Id).ToHashSet();

        var processedRadioIds = new HashSet<string>(StringComparer.Ordinal);
        foreach (var transceiver in pkt.Transceivers)
        {
            foreach (var (radioId, radio) in GetMatchingRadioEntries(transceiver.Frequency))
            {
                // A radio matched by several transceivers in one packet is handled once, under the
                // first matching transceiver's frequency.
                if (!processedRadioIds.Add(radioId))
                    continue;

                if (!radio.RxEnabled)
                    continue;

                bool isSelf = string.Equals(pkt.Callsign, _callsign, StringComparison.OrdinalIgnoreCase);
                // The client's own callsign is ignored on radios it can transmit on, and while PTT
                // is held every packet is ignored on TX-enabled radios. A radio with TX off still
                // hears both.
                bool isSuppressed = isSelf && radio.TxEnabled;
                bool isPttSuppressed = _ptt && radio.TxEnabled;

                if (isSuppressed || isPttSuppressed)
                    continue;

                anyActive = true;
                radio.LastTransmitCallsign = pkt.Callsign;
                // Marks the radio as hearing voice for the 2 s check in MaintainVoiceTimeout.
                radio.LastVoiceTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

                string contextKey = radioId + ":" + pkt.Callsign;
                // A last packet ends only a callsign that was live. The last packet of an unknown
                // callsign fires nothing but still refreshes the voice time.
                if (pkt.LastPacket)
                {
                    if (radio.LiveTransmittingCallsigns.Remove(pkt.Callsign))
                    {
                        StationRxEnd?.Invoke(this, new StationRxEventArgs(transceiver.Frequency, pkt.Callsign, pkt.Transceivers.Select(t => t.Id).ToList()));
                        _logger?.LogDebug("StationRxEnd: Radio={Radio} Frequency={Frequency} Callsign={Callsign}", radioId, transceiver.Frequency, pkt.Callsign);
                        _activeCallsignTransceiverIds.Remove(contextKey);
                    }
                }
                else if (!radio.LiveTransmittingCallsigns.Contains(pkt.Callsign))
                {
                    // We weren't transmitting before, fire StationRxBegin
                    StationRxBegin?.Invoke(this, new StationRxEventArgs(transceiver.Frequency, pkt.Callsign, currentTransceiverIds.ToList()));
                    _logger?.LogDebug("StationRxBegin: Radio={Radio} Frequency={Frequency} Callsign={Callsign}", radioId, transceiver.Frequency, pkt.Callsign);
                    radio.LiveTransmittingCallsigns.Add(pkt.Callsign);
                    // Each packet builds a new id set, so a set stored here is not changed by
                    // later packets.
                    _activeCallsignTransceiverIds[contextKey] = currentTransceiverIds;
                }
                else if (_activeCallsignTransceiverIds.TryGetValue(contextKey, out var prevIds) &&
                         !prevIds.SetEquals(currentTransceiverIds))
                {
                    // Same callsign is still transmitting, but the transceiver group
                    // (cross-coupling) has changed. Fire end then begin so that the
                    // UI updates its per-link indicators immediately.
                    StationRxEnd?.Invoke(this, new StationRxEventArgs(transceiver.Frequency, pkt.Callsign, _activeCallsignTransceiverIds[contextKey].ToList()));
                    _logger?.LogDebug("StationRxEnd (Transceiver Changed): Radio={Radio} Frequency={Frequency} Callsign={Callsign}", radioId, transceiver.Frequency, pkt.Callsign);
                    StationRxBegin?.Invoke(this, new StationRxEventArgs(transceiver.Frequency, pkt.Callsign, currentTransceiverIds.ToList()));
                    _logger?.LogDebug("StationRxBegin (Transceiver Changed): Radio={Radio} Frequency={Frequency} Callsign={Callsign}", radioId, transceiver.Frequency, pkt.Callsign);
                    // Only a change in the set of ids triggers this; the same ids in another order
                    // compare equal.
                    _activeCallsignTransceiverIds[contextKey] = currentTransceiverIds;
                }
            }
        }
        // True if any radio accepted the packet.
        return anyActive;
    }

    private bool IsRadioActive(string radioId)
    {
        return _radioState.ContainsKey(radioId);
    }

    private IEnumerable<KeyValuePair<string, RadioState>> GetMatchingRadioEntries(uint frequency)
    {
        // Linear scan; several radios may share a frequency, and all of them are returned.
        return _radioState.Where(kv => kv.Value.Frequency == frequency);
    }

    private void SetPlaybackOutputsInternal(string radioId, IReadOnlyList<PlaybackOutputConfiguration> playbackOutputs)
    {
        if (!_radioState.TryGetValue(radioId, out var radio))
            return;

        var existing = radio.PlaybackOutputs;
        // Same count with the same route and channel at each index updates gain and RX in place,
        // keeping the existing state objects. Example: [Headset/Left] to [Headset/Left at gain
        // 0.5] changes only the gain, while [Headset/Left] to [Speaker/Left] replaces the list.
        if (existing.Count == playbackOutputs.Count)
        {
            bool sameRoutingShape = true;
            for (int i = 0; i < playbackOutputs.Count; i++)
            {
                if (existing[i].PlaybackDeviceRoute != playbackOutputs[i].PlaybackDeviceRoute ||
                    existing[i].Channel != playbackOutputs[i].Channel)
                {
                    sameRoutingShape = false;
                    break;
                }
            }

            if (sameRoutingShape)
            {
                for (int i = 0; i < playbackOutputs.Count; i++)
                {
                    existing[i].Gain = playbackOutputs[i].Gain;
                    existing[i].RxEnabled = playbackOutputs[i].RxEnabled;
                }
                return;
            }
        }

        radio.PlaybackOutputs = playbackOutputs.Select(output => new RadioPlaybackOutputState
        {
            PlaybackDeviceRoute = output.PlaybackDeviceRoute,
            Channel = output.Channel,
            Gain = output.Gain,
            RxEnabled = output.RxEnabled,
        }).ToList();
    }

    private void RemoveFrequencyInternal(string radioId)
    {
        if (!_radioState.TryGetValue(radioId, out var radio))
            return;

        // Ensure any active transmission end events are fired before removal
        FrequencyRxEnd?.Invoke(this, new FrequencyRxEventArgs(radio.Frequency));
        foreach (var callsign in radio.LiveTransmittingCallsigns)
        {
            StationRxEnd?.Invoke(this, new StationRxEventArgs(radio.Frequency, callsign, []));
        }

        // A full reset, including clicks and receive counts, happens before the entry is dropped.
        ResetRadioFx(radioId);
        _radioState.Remove(radioId);

        // Cleanup context-based state for this radio
        var contextsToRemove = _activeCallsignTransceiverIds.Keys.Where(key => key.StartsWith(radioId + ":", StringComparison.Ordinal)).ToList();
        foreach (var key in contextsToRemove)
        {
            _activeCallsignTransceiverIds.Remove(key);
        }

        _logger?.LogInformation("RemoveFrequency Radio={Radio} Frequency={Frequency}",
            radioId, radio.Frequency);
    }

    /// <summary>
    /// Both matches either device; Headset and Speaker match only their own.
    /// </summary>
    private static bool RouteIncludesDevice(PlaybackDeviceRoute playbackDeviceRoute, bool onHeadset)
    {
        return playbackDeviceRoute == PlaybackDeviceRoute.Both ||
               (onHeadset && playbackDeviceRoute == PlaybackDeviceRoute.Headset) ||
               (!onHeadset && playbackDeviceRoute == PlaybackDeviceRoute.Speaker);
    }

    /// <summary>
    /// Reads the click from an embedded WAV resource. On failure the empty array remains, and
    /// clicks are built from it.
    /// </summary>
    private void LoadClickSound()
    {
        try
        {
            _clickSound = WavFileReader.LoadFromEmbeddedResource(
                "MIROLOR.Sdk.Net.resources.click.wav",
                typeof(RadioSimulation));
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to load click sound");
        }
    }

    /// <summary>
    /// Stops both timers; a callback already running may still finish.
    /// </summary>
    public void Dispose()
    {
        _vuMeter.VuLevelChanged -= VuLevelChanged;
        _maintenanceTimer?.Dispose();
        _voiceTimeoutTimer?.Dispose();
    }
}
