using MIROLOR.Sdk.Net.Domain.Audio;
using MIROLOR.Sdk.Net.Domain.Events;

namespace Quamerio.Miretro.Voice;

public interface IVoiceManager
{
    event EventHandler<AudioBackendsChangedEventArgs>? BackendsChanged;
    event EventHandler<CaptureDevicesChangedEventArgs>? CaptureDevicesChanged;
    event EventHandler<PlaybackDevicesChangedEventArgs>? PlaybackDevicesChanged;
    /// <summary>
    /// The raw microphone level, raised whether or not PTT is pressed.
    /// </summary>
    event EventHandler<double>? VuLevelChanged;
    event EventHandler<ComVolumeChangedEventArgs>? ComVolumeChanged;

    bool OverrideRadioPower { set; }

    void SetPtt(bool pressed);
    /// <summary>
    /// Gain is in decibels. The implementation converts it to a linear factor.
    /// </summary>
    void SetMicrophoneGain(int gainDb);
    void SetEnableRadioEffects(bool enable);
    void SetEnableHfSquelch(bool enable);
    void SetEnableIncomingAgc(bool enable);
    void SetSplitAudioChannels(bool enable);
    /// <summary>
    /// comNumber 1 selects COM1. Any other value is treated as COM2.
    /// </summary>
    void SetComVolume(int comNumber, int volumePercent);
    void EnumerateAudioBackends();
    void SetAudioBackend(AudioBackendInfo backend);
    void SetSpeakerDevice(AudioDeviceInfo device);
    void SetHeadsetDevice(AudioDeviceInfo device);
    void SetCaptureDevice(AudioDeviceInfo device);
    void UpdateAudioSettings();
    void SetComPlaybackDevice(int comNumber, bool onHeadset);
    IReadOnlyList<RecentTransmission> GetRecentTransmissions();
}
