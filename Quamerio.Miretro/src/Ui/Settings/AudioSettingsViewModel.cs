/*
 * Backs an audio settings screen: it lists the audio backends and the capture and output devices
 * reported by the voice manager, restores the saved selections from config, and sends each edit to
 * the voice manager as soon as it is made. Voice manager events may arrive off the UI thread, so
 * each handler reposts itself to the Avalonia dispatcher before touching bound collections or
 * properties. The toggles, COM volumes and microphone gain are loaded from config, registered with
 * a ChangeTracker as a starting point, and every later edit is passed to that tracker, whose
 * HasUnsavedChanges is mirrored here for binding. Two flags break feedback loops: one keeps
 * restored device selections from being sent back to the voice manager, the other keeps COM
 * volumes it reports from being echoed back.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using MIROLOR.Sdk.Net.Domain.Audio;
using MIROLOR.Sdk.Net.Domain.Events;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Voice;

namespace Quamerio.Miretro.Ui.Settings
{
    public partial class AudioSettingsViewModel : ObservableObject, IDisposable
    {
        private readonly IVoiceManager _voiceManager;
        private readonly IMiretroConfig _miretroConfig;
        /// <summary>
        /// Receives every tracked value through TrackChange; the constructor copies its
        /// HasUnsavedChanges notifications into this view model's own property.
        /// </summary>
        private readonly ChangeTracker _changeTracker = new ChangeTracker();
        /// <summary>
        /// While true, the COM volume hooks update the tracker but skip SetComVolume; it is set
        /// during RevertChanges and while applying volumes that the voice manager reports.
        /// </summary>
        private bool _updatingFromAircraft = false;
        /// <summary>
        /// While true, the device and backend selection commands update their property but skip the
        /// voice manager call; it is held while the device-list handlers restore the saved
        /// selections.
        /// </summary>
        private bool _suppressDeviceCommands = false;

        /// <summary>
        /// Each of these lists is cleared and refilled from scratch by its change handler, so items
        /// never carry over between refreshes.
        /// </summary>
        public ObservableCollection<AudioBackendInfo> AudioBackends { get; } = new();
        public ObservableCollection<AudioDeviceInfo> CaptureDevices { get; } = new();
        public ObservableCollection<AudioDeviceInfo> OutputDevices { get; } = new();

        [ObservableProperty]
        private AudioBackendInfo? _selectedAudioBackend;

        [ObservableProperty]
        private AudioDeviceInfo? _selectedCaptureDevice;

        [ObservableProperty]
        private AudioDeviceInfo? _selectedHeadsetDevice;

        [ObservableProperty]
        private AudioDeviceInfo? _selectedSpeakerDevice;

        [ObservableProperty]
        private bool _splitAudioChannels;

        [ObservableProperty]
        private bool _disableAudioEffects;

        [ObservableProperty]
        private bool _incomingAgcEnabled;

        [ObservableProperty]
        private bool _hfSquelchEnabled;

        [ObservableProperty]
        private int _com1Volume;

        [ObservableProperty]
        private int _com2Volume;

        [ObservableProperty]
        private int _microphoneGain;

        [ObservableProperty]
        private bool _hasUnsavedChanges;

        /// <summary>
        /// Percentage from 0 to 100, scaled in OnVuLevelChanged from the 0.0 to 1.0 level the voice
        /// manager reports.
        /// </summary>
        [ObservableProperty]
        private double _vuLevel;

        public AudioSettingsViewModel(IVoiceManager voiceManager, IMiretroConfig config)
        {
            // The handlers are attached before EnumerateAudioBackends is called, so any change
            // events raised by that enumeration already reach them.
            _voiceManager = voiceManager;
            _miretroConfig = config;
            
            // Subscribe to voice manager events
            _voiceManager.BackendsChanged += OnBackendsChanged;
            _voiceManager.CaptureDevicesChanged += OnCaptureDevicesChanged;
            _voiceManager.PlaybackDevicesChanged += OnPlaybackDevicesChanged;
            _voiceManager.VuLevelChanged += OnVuLevelChanged;
            _voiceManager.ComVolumeChanged += OnComVolumeChanged;
            
            // Initialize with current backend and devices
            _voiceManager.EnumerateAudioBackends();
            
            // Initialize settings from config
            DisableAudioEffects = _miretroConfig.DisableAudioEffects;
            // Each assignment runs the matching On...Changed hook below, which passes the value to
            // the tracker and sends it to the voice manager; the toolkit setter skips the hook
            // when the config value equals the field's default of false or 0.
            SplitAudioChannels = _miretroConfig.SplitAudioChannels;
            HfSquelchEnabled = _miretroConfig.HfSquelchEnabled;
            IncomingAgcEnabled = _miretroConfig.IncomingAgcEnabled;
            Com1Volume = _miretroConfig.Com1Volume;
            Com2Volume = _miretroConfig.Com2Volume;
            MicrophoneGain = _miretroConfig.MicrophoneGain;
            
            // Runs after the config values are loaded so the tracker's starting values are the
            // saved ones; calling it earlier would register the defaults instead.
            InitializeTracking();

            // Subscribe to change tracker to update HasUnsavedChanges property
            _changeTracker.PropertyChanged += (sender, e) =>
            {
                // Only the tracker's HasUnsavedChanges notification is forwarded; its other
                // property changes are ignored.
                if (e.PropertyName == nameof(ChangeTracker.HasUnsavedChanges))
                {
                    HasUnsavedChanges = _changeTracker.HasUnsavedChanges;
                }
            };
        }

        /// <summary>
        /// Delegates to the tracker; nothing here writes values to config or the voice manager
        /// directly.
        /// </summary>
        public void ApplyChanges()
        {
            _changeTracker.ApplyChangesIfNeeded();
        }

        /// <summary>
        /// Reloads the saved values into the tracked properties, resets the tracker, then asks the
        /// voice manager to refresh its audio settings.
        /// </summary>
        public void RevertChanges()
        {
            // With the flag set, the COM volume hooks do not call SetComVolume, while the other
            // hooks still send their reverted values immediately; try/finally clears the flag even
            // if an assignment throws.
            _updatingFromAircraft = true;
            try
            {
                // Revert to saved values from config
                DisableAudioEffects = _miretroConfig.DisableAudioEffects;
                SplitAudioChannels = _miretroConfig.SplitAudioChannels;
                HfSquelchEnabled = _miretroConfig.HfSquelchEnabled;
                IncomingAgcEnabled = _miretroConfig.IncomingAgcEnabled;
                Com1Volume = _miretroConfig.Com1Volume;
                Com2Volume = _miretroConfig.Com2Volume;
                MicrophoneGain = _miretroConfig.MicrophoneGain;
            }
            finally
            {
                _updatingFromAircraft = false;
            }
            
            // Reset change tracker state
            _changeTracker.ResetChanges();
            
            // Update voice manager with reverted settings
            _voiceManager.UpdateAudioSettings();
        }

        /// <summary>
        /// The generated command sets the selection, yields to the dispatcher, and only then checks
        /// the suppression flag, so a call that arrives while a handler is restoring saved devices
        /// leaves the voice manager untouched.
        /// </summary>
        [RelayCommand]
        private async Task SpeakerDeviceSelected(AudioDeviceInfo? device)
        {
            // A null argument, such as a cleared selection, is ignored and leaves the current
            // device selected.
            if (device is null) return;
            SelectedSpeakerDevice = device;
            
            // Yield to let UI update immediately
            await Task.Yield();
            
            // The flag is read after the yield, not before, so it reflects the state at the moment
            // the voice manager would be called.
            if (!_suppressDeviceCommands)
            {
                _voiceManager.SetSpeakerDevice(device);
            }
        }

        /// <summary>
        /// Same sequence as the speaker command, but routed to SetHeadsetDevice.
        /// </summary>
        [RelayCommand]
        private async Task HeadsetDeviceSelected(AudioDeviceInfo? device)
        {
            if (device is null) return;
            SelectedHeadsetDevice = device;
            
            // Yield to let UI update immediately
            await Task.Yield();
            
            if (!_suppressDeviceCommands)
            {
                _voiceManager.SetHeadsetDevice(device);
            }
        }

        /// <summary>
        /// Same sequence as the speaker command, but routed to SetCaptureDevice.
        /// </summary>
        [RelayCommand]
        private async Task CaptureDeviceSelected(AudioDeviceInfo? device)
        {
            if (device is null) return;
            SelectedCaptureDevice = device;
            
            // Yield to let UI update immediately
            await Task.Yield();
            
            if (!_suppressDeviceCommands)
            {
                _voiceManager.SetCaptureDevice(device);
            }
        }

        /// <summary>
        /// Switching backend clears all three device selections before the voice manager is told,
        /// so no device from the previous lists stays selected.
        /// </summary>
        [RelayCommand]
        private async Task AudioBackendSelected(AudioBackendInfo? backend)
        {
            if (backend is null) return;
            SelectedAudioBackend = backend;
            // Each cleared value goes through its selection hook, so the tracker also receives
            // null for all three devices.
            SelectedCaptureDevice = null;
            SelectedHeadsetDevice = null;
            SelectedSpeakerDevice = null;
            
            // Yield to let UI update immediately
            await Task.Yield();
            
            if (!_suppressDeviceCommands)
            {
                _voiceManager.SetAudioBackend(backend);
            }
        }

        /// <summary>
        /// Rebuilds the output list and restores the saved headset and speaker choices; both roles
        /// are picked from the same list of playback devices.
        /// </summary>
        private async void OnPlaybackDevicesChanged(object? sender, PlaybackDevicesChangedEventArgs e)
        {
            // Marshal to UI thread since this comes from audio processing thread
            if (!Dispatcher.UIThread.CheckAccess())
            {
                // Reposts the same call with the same arguments; on the UI thread the access check
                // passes and the body runs.
                Dispatcher.UIThread.Post(() => OnPlaybackDevicesChanged(sender, e));
                return;
            }
            
            OutputDevices.Clear();
            foreach (var device in e.Devices) OutputDevices.Add(device);

            // Suppress backend events while initializing
            _suppressDeviceCommands = true;
            // Selections restored here are saved values, so the flag keeps any command they
            // trigger from sending them straight back to the voice manager.
            try
            {
                if (_miretroConfig.HeadsetDeviceId is not null)
                {
                    // Ids are compared as strings: a device whose Id converts to the same text as
                    // the stored HeadsetDeviceId is chosen, and a device with a null Id never
                    // matches a stored id.
                    var headset = OutputDevices.FirstOrDefault(x => x.Id?.ToString() == _miretroConfig.HeadsetDeviceId);
                    if (headset is not null)
                    {
                        SelectedHeadsetDevice = headset;
                        // Yielding while the flag is still set lets dispatcher work queued by the
                        // selection change run first, so any command it triggers sees the
                        // suppression.
                        await Task.Yield();
                    }
                }
                
                if (_miretroConfig.SpeakerDeviceId is not null)
                {
                    var speaker = OutputDevices.FirstOrDefault(x => x.Id?.ToString() == _miretroConfig.SpeakerDeviceId);
                    if (speaker is not null)
                    {
                        SelectedSpeakerDevice = speaker;
                        await Task.Yield();
                    }
                }
            }
            finally
            {
                // Cleared in finally so later user selections reach the voice manager even if
                // restoring a saved device fails.
                _suppressDeviceCommands = false;
            }
        }

        /// <summary>
        /// Same pattern as the playback handler, for the single saved capture device.
        /// </summary>
        private async void OnCaptureDevicesChanged(object? sender, CaptureDevicesChangedEventArgs e)
        {
            // Marshal to UI thread since this comes from audio processing thread
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => OnCaptureDevicesChanged(sender, e));
                return;
            }
            
            CaptureDevices.Clear();
            foreach (var device in e.Devices) CaptureDevices.Add(device);

            // Suppress backend events while initializing
            _suppressDeviceCommands = true;
            try
            {
                if (_miretroConfig.CaptureDeviceId is not null)
                {
                    // A saved id that matches no device in the new list leaves the current
                    // selection unchanged.
                    var captureDevice = CaptureDevices.FirstOrDefault(x => x.Id?.ToString() == _miretroConfig.CaptureDeviceId);
                    if (captureDevice is not null)
                    {
                        SelectedCaptureDevice = captureDevice;
                        await Task.Yield();
                    }
                }
            }
            finally
            {
                _suppressDeviceCommands = false;
            }
        }

        /// <summary>
        /// Rebuilds the backend list from the key/value pairs in the event, then selects the saved
        /// backend or falls back to the first one.
        /// </summary>
        private async void OnBackendsChanged(object? sender, AudioBackendsChangedEventArgs e)
        {
            // Marshal to UI thread since this could come from audio processing thread
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => OnBackendsChanged(sender, e));
                return;
            }
            
            AudioBackends.Clear();
            foreach (var backend in e.Backends)
            {
                // Each pair's key and value become the two constructor arguments of one
                // AudioBackendInfo.
                AudioBackends.Add(new AudioBackendInfo(backend.Key, backend.Value));
            }

            // Apply initial backend selection here (after list is populated)
            _suppressDeviceCommands = true;
            try
            {
                if (_miretroConfig.AudioBackend is not null)
                {
                    // Matched by Name against the saved backend; if the saved name is not in the
                    // list, nothing is selected and the first-backend fallback is not used.
                    var savedBackend = AudioBackends.FirstOrDefault(x => x.Name == _miretroConfig.AudioBackend);
                    if (savedBackend is not null)
                    {
                        SelectedAudioBackend = savedBackend;
                        await Task.Yield();
                    }
                }
                else if (AudioBackends.Count > 0)
                {
                    // With no saved backend and a list of, say, A and B, A is selected; with an
                    // empty list nothing is selected.
                    var firstBackend = AudioBackends[0];
                    SelectedAudioBackend = firstBackend;
                    await Task.Yield();
                }
            }
            finally
            {
                _suppressDeviceCommands = false;
            }
        }

        /// <summary>
        /// Updates the meter only and does not touch the change tracker.
        /// </summary>
        private void OnVuLevelChanged(object? sender, double level)
        {
            // Marshal to UI thread since this comes from audio processing thread
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => OnVuLevelChanged(sender, level));
                return;
            }

            // For example, a reported level of 0.37 becomes a VuLevel of 37.
            VuLevel = level * 100.0; // Convert to percentage (0.0-1.0 -> 0-100)
        }

        /// <summary>
        /// Applies a COM volume reported by the voice manager so the sliders follow it without
        /// sending the value back.
        /// </summary>
        private void OnComVolumeChanged(object? sender, ComVolumeChangedEventArgs e)
        {
            // Marshal to UI thread since this could come from audio processing thread
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => OnComVolumeChanged(sender, e));
                return;
            }

            // Update the appropriate volume property without triggering set handlers
            _updatingFromAircraft = true;
            try
            {
                // Only COM numbers 1 and 2 are handled; any other number is ignored.
                if (e.ComNumber == 1)
                {
                    Com1Volume = e.VolumePercent;
                }
                else if (e.ComNumber == 2)
                {
                    Com2Volume = e.VolumePercent;
                }
            }
            finally
            {
                _updatingFromAircraft = false;
            }
        }

        /// <summary>
        /// Detaches the five voice manager handlers attached in the constructor so the voice
        /// manager no longer calls into this instance.
        /// </summary>
        public void Dispose()
        {
            _voiceManager.BackendsChanged -= OnBackendsChanged;
            _voiceManager.CaptureDevicesChanged -= OnCaptureDevicesChanged;
            _voiceManager.PlaybackDevicesChanged -= OnPlaybackDevicesChanged;
            _voiceManager.VuLevelChanged -= OnVuLevelChanged;
            _voiceManager.ComVolumeChanged -= OnComVolumeChanged;
        }

        /// <summary>
        /// Registers the seven config-backed settings with their freshly loaded values.
        /// </summary>
        private void InitializeTracking()
        {
            // Track all properties for change management
            // Note: Audio backend and device selection properties are NOT tracked for apply/revert
            // They are handled immediately via voice manager calls
            _changeTracker.TrackChange(nameof(SplitAudioChannels), SplitAudioChannels);
            _changeTracker.TrackChange(nameof(DisableAudioEffects), DisableAudioEffects);
            _changeTracker.TrackChange(nameof(HfSquelchEnabled), HfSquelchEnabled);
            _changeTracker.TrackChange(nameof(IncomingAgcEnabled), IncomingAgcEnabled);
            _changeTracker.TrackChange(nameof(Com1Volume), Com1Volume);
            _changeTracker.TrackChange(nameof(Com2Volume), Com2Volume);
            _changeTracker.TrackChange(nameof(MicrophoneGain), MicrophoneGain);
        }

        /// <summary>
        /// The four selection hooks only pass the new value, including null, to the tracker; the
        /// voice manager calls for devices happen in the commands instead.
        /// </summary>
        partial void OnSelectedAudioBackendChanged(AudioBackendInfo? value)
        {
            _changeTracker.TrackChange(nameof(SelectedAudioBackend), value);
        }

        partial void OnSelectedCaptureDeviceChanged(AudioDeviceInfo? value)
        {
            _changeTracker.TrackChange(nameof(SelectedCaptureDevice), value);
        }

        partial void OnSelectedHeadsetDeviceChanged(AudioDeviceInfo? value)
        {
            _changeTracker.TrackChange(nameof(SelectedHeadsetDevice), value);
        }

        partial void OnSelectedSpeakerDeviceChanged(AudioDeviceInfo? value)
        {
            _changeTracker.TrackChange(nameof(SelectedSpeakerDevice), value);
        }

        /// <summary>
        /// Like the other toggles below, it sends the new value to the voice manager on every
        /// change, including changes made by the constructor and RevertChanges.
        /// </summary>
        partial void OnSplitAudioChannelsChanged(bool value)
        {
            _changeTracker.TrackChange(nameof(SplitAudioChannels), value);
            // Apply the change immediately to voice manager
            _voiceManager.SetSplitAudioChannels(value);
        }

        partial void OnDisableAudioEffectsChanged(bool value)
        {
            _changeTracker.TrackChange(nameof(DisableAudioEffects), value);
            // Apply the change immediately to voice manager (note: inverted logic)
            // DisableAudioEffects = true means EnableRadioEffects = false
            _voiceManager.SetEnableRadioEffects(!value);
        }

        partial void OnIncomingAgcEnabledChanged(bool value)
        {
            _changeTracker.TrackChange(nameof(IncomingAgcEnabled), value);
            // Apply the change immediately to voice manager
            _voiceManager.SetEnableIncomingAgc(value);
        }

        partial void OnHfSquelchEnabledChanged(bool value)
        {
            _changeTracker.TrackChange(nameof(HfSquelchEnabled), value);
            // Apply the change immediately to voice manager
            _voiceManager.SetEnableHfSquelch(value);
        }

        /// <summary>
        /// The tracker always sees the new volume, but SetComVolume is skipped while
        /// _updatingFromAircraft is set, which prevents echoing reported volumes and reverted
        /// values.
        /// </summary>
        partial void OnCom1VolumeChanged(int value)
        {
            _changeTracker.TrackChange(nameof(Com1Volume), value);
            
            // Apply the change immediately to voice manager, but not when updating from aircraft
            if (!_updatingFromAircraft)
            {
                _voiceManager.SetComVolume(1, value);
            }
        }

        /// <summary>
        /// Mirror of the COM1 hook, sending channel number 2 to SetComVolume.
        /// </summary>
        partial void OnCom2VolumeChanged(int value)
        {
            _changeTracker.TrackChange(nameof(Com2Volume), value);
            
            // Apply the change immediately to voice manager, but not when updating from aircraft
            if (!_updatingFromAircraft)
            {
                _voiceManager.SetComVolume(2, value);
            }
        }

        /// <summary>
        /// Unlike the COM volumes, the gain is not guarded by _updatingFromAircraft, so a revert
        /// also sends it to the voice manager.
        /// </summary>
        partial void OnMicrophoneGainChanged(int value)
        {
            _changeTracker.TrackChange(nameof(MicrophoneGain), value);
            // Apply the change immediately to voice manager
            _voiceManager.SetMicrophoneGain(value);
        }
    }
}
