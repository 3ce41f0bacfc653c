/*
 * Collects per-radio state: frequency, transceivers, TX and RX flags, playback outputs, and
 * separate headset and speaker effect states. The cross-couple flags, the transceiver list and the
 * live-callsign list expose private fields without setters, so callers can change list contents
 * but cannot replace the lists or flip the cross-couple flags.
 */
using MIROLOR.Sdk.Net.Domain.Radio;

namespace MIROLOR.Sdk.Net.Core.Voice.Models;

internal class RadioState {
    private bool _crossCouple;
    private bool _crossCoupleAcross;
    private List<Transceiver> _transceivers = [];

    public int SortOrder { get; set; }
    public uint Frequency { get; set; }
    public TransceiverSourceMode TransceiverSourceMode { get; set; }
    public List<Transceiver> Transceivers => _transceivers;
    public int HeadsetLastRxCount { get; set; }
    public int SpeakerLastRxCount { get; set; }
    public bool HfSquelchEnabled { get; set; }
    public bool TxEnabled { get; set; }
    public bool RxEnabled { get; set; }
    public List<RadioPlaybackOutputState> PlaybackOutputs { get; set; } = [];
    public RadioOutputFxState HeadsetFxState { get; } = new();
    public RadioOutputFxState SpeakerFxState { get; } = new();
    public bool CrossCouple => _crossCouple;
    public bool CrossCoupleAcross => _crossCoupleAcross;
    public bool RadioEffectsEnabled { get; set; } = true;
    private string _lastTransmitCallsign = string.Empty;
    /// <summary>
    /// Write-only: the value can be assigned from outside, but no getter returns it.
    /// </summary>
    public string LastTransmitCallsign { set => _lastTransmitCallsign = value; }
    private List<string> _liveTransmittingCallsigns = [];
    public List<string> LiveTransmittingCallsigns => _liveTransmittingCallsigns;
    public long LastVoiceTime { get; set; }
}
