/*
 * Backs the notification settings screen: the constructor fills the playback device list from the
 * sound manager, copies the alert flags and the saved device id from the config, then hands every
 * current value to a ChangeTracker. Later edits reach the tracker through the generated
 * property-changed hooks, and the tracker's own unsaved-changes flag is copied into
 * HasUnsavedChanges for the view. ApplyChanges leaves committing to the tracker. Picking a device
 * through the command is different, because it writes the device id to the config and switches the
 * sound manager output at once.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MIROLOR.Sdk.Net.Domain.Audio;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Sounds;

namespace Quamerio.Miretro.Ui.Settings
{
    /// <summary>
    /// Represents the view model for the notifications settings view.
    /// </summary>
    public partial class NotificationsSettingsViewModel : ObservableObject, IDisposable
    {
        private readonly ISoundManager _soundManager;
        private readonly IMiretroConfig _miretroConfig;
        /// <summary>
        /// Owned by this view model; it is given one value per property name and exposes its own
        /// HasUnsavedChanges flag.
        /// </summary>
        private readonly ChangeTracker _changeTracker = new();


        /// <summary>
        ///     Collection of available audio output devices.
        /// </summary>
        public ObservableCollection<AudioDeviceInfo> AudioDevices { get; } = new();

        /// <summary>
        /// Stays null when the saved device id matches no available device.
        /// </summary>
        [ObservableProperty] private AudioDeviceInfo? _selectedAudioDevice;
        [ObservableProperty] private bool _alertNewPrivateMessage;
        [ObservableProperty] private bool _alertRadioMessage;
        [ObservableProperty] private bool _alertDirectRadioMessage;
        [ObservableProperty] private bool _alertNetworkBroadcast;
        [ObservableProperty] private bool _alertSelcalNotification;
        [ObservableProperty] private bool _alertDisconnected;
        [ObservableProperty] private bool _hasUnsavedChanges;

        public NotificationsSettingsViewModel(
            ISoundManager soundManager,
            IMiretroConfig miretroConfig)
        {
            _soundManager = soundManager;
            _miretroConfig = miretroConfig;

            // Only the tracker's HasUnsavedChanges notifications are copied across; any other
            // property names it raises are ignored.
            _changeTracker.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(ChangeTracker.HasUnsavedChanges))
                {
                    HasUnsavedChanges = _changeTracker.HasUnsavedChanges;
                }
            };

            foreach (var device in _soundManager.GetAvailablePlaybackDevices())
            {
                AudioDevices.Add(device);
            }

            // The generated setters fire the On...Changed hooks only when the value differs from
            // the field's current false, so flags loaded as false reach the tracker only through
            // InitializeTracking.
            AlertNewPrivateMessage = _miretroConfig.AlertPrivateMessage;
            AlertRadioMessage = _miretroConfig.AlertRadioMessage;
            AlertDirectRadioMessage = _miretroConfig.AlertDirectRadioMessage;
            AlertNetworkBroadcast = _miretroConfig.AlertNetworkBroadcast;
            AlertSelcalNotification = _miretroConfig.AlertSelcalNotification;
            AlertDisconnected = _miretroConfig.AlertDisconnected;

            //Initialize selected audio device
            if (_miretroConfig.NotificationSoundsAudioDeviceId != null)
            {
                var selectedDevice = AudioDevices.FirstOrDefault(d => d.Id == _miretroConfig.NotificationSoundsAudioDeviceId);
                // If the saved id names a device that is no longer listed, nothing is selected and
                // the config keeps the old id.
                if (selectedDevice != null)
                {
                    SelectedAudioDevice = selectedDevice;
                }
            }
            else
            {
                // With no saved id, the system default device is preferred, otherwise the first
                // listed one; for devices [A, B(default)] this picks B. An empty list leaves
                // everything unset.
                var defaultDevice = AudioDevices.FirstOrDefault(d => d.IsDefault) ?? AudioDevices.FirstOrDefault();
                if (defaultDevice != null)
                {
                    SelectedAudioDevice = defaultDevice;
                    // The choice is saved to the config and applied to the sound manager right
                    // away, so the next construction takes the saved-id branch.
                    _miretroConfig.NotificationSoundsAudioDeviceId = defaultDevice.Id;
                    _soundManager.SetOutputDevice(defaultDevice.Id);
                }
            }

            // Initialize change tracking with current values
            InitializeTracking();
        }

        public void ApplyChanges()
        {
            // Whether anything is written depends only on the tracker's own state; this method
            // adds no checks.
            _changeTracker.ApplyChangesIfNeeded();
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Called last in the constructor so that the tracker receives every loaded value,
        /// including the ones whose setters raised no hook.
        /// </summary>
        private void InitializeTracking()
        {
            _changeTracker.TrackChange(nameof(SelectedAudioDevice), SelectedAudioDevice);
            _changeTracker.TrackChange(nameof(AlertNewPrivateMessage), AlertNewPrivateMessage);
            _changeTracker.TrackChange(nameof(AlertRadioMessage), AlertRadioMessage);
            _changeTracker.TrackChange(nameof(AlertDirectRadioMessage), AlertDirectRadioMessage);
            _changeTracker.TrackChange(nameof(AlertNetworkBroadcast), AlertNetworkBroadcast);
            _changeTracker.TrackChange(nameof(AlertSelcalNotification), AlertSelcalNotification);
            _changeTracker.TrackChange(nameof(AlertDisconnected), AlertDisconnected);
        }

        /// <summary>
        /// Exposed as the generated HandleAudioDeviceSelectedCommand; a null argument does nothing.
        /// </summary>
        [RelayCommand]
        private async Task HandleAudioDeviceSelected(AudioDeviceInfo device)
        {
            if (device != null)
            {
                // Update the config
                _miretroConfig.NotificationSoundsAudioDeviceId = device.Id;
                // The config id is written before yielding, and the output device switch then runs
                // in a later continuation instead of inline within the command call.
                await Task.Yield();
                
                _soundManager.SetOutputDevice(device.Id);
            }
        }

        /// <summary>
        /// Each hook passes the new value to the tracker under the same name used in
        /// InitializeTracking; setting SelectedAudioDevice notifies only the tracker and does not
        /// itself touch the config or the sound manager.
        /// </summary>
        partial void OnSelectedAudioDeviceChanged(AudioDeviceInfo? value) => _changeTracker.TrackChange(nameof(SelectedAudioDevice), value);
        partial void OnAlertNewPrivateMessageChanged(bool value) => _changeTracker.TrackChange(nameof(AlertNewPrivateMessage), value);
        partial void OnAlertRadioMessageChanged(bool value) => _changeTracker.TrackChange(nameof(AlertRadioMessage), value);
        partial void OnAlertDirectRadioMessageChanged(bool value) => _changeTracker.TrackChange(nameof(AlertDirectRadioMessage), value);
        partial void OnAlertNetworkBroadcastChanged(bool value) => _changeTracker.TrackChange(nameof(AlertNetworkBroadcast), value);
        partial void OnAlertSelcalNotificationChanged(bool value) => _changeTracker.TrackChange(nameof(AlertSelcalNotification), value);
        partial void OnAlertDisconnectedChanged(bool value) => _changeTracker.TrackChange(nameof(AlertDisconnected), value);
    }
}
