/*
 * Coordinates a tabbed settings window whose five child view models all edit the same config
 * object. Each child's HasUnsavedChanges notification is combined into one parent flag, which
 * enables the apply command and decides whether Cancel asks before discarding. Applying copies
 * every child's values into the config, refreshes appearance resources, lets each child run its
 * own ApplyChanges, saves once, then notifies the voice manager and event bus only for the areas
 * that changed. The message-box overlay's visibility is mirrored into OverlayVisible. Dispose
 * unhooks the handlers and disposes the children, first reverting unsaved audio edits if nothing
 * was saved.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Shared.MessageBox;
using Quamerio.Miretro.Sounds;
using Quamerio.Miretro.Shared;
using Quamerio.Miretro.Ui.Settings;
using Quamerio.Miretro.Voice;

namespace Quamerio.Miretro.Ui.ViewModels;

public partial class SettingsWindowViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Starts in YesNo mode, and Cancel sets YesNo again before showing it, so the discard prompt
    /// always offers Yes and No.
    /// </summary>
    public MessageBoxOverlayViewModel MessageBoxOverlay { get; } = new MessageBoxOverlayViewModel
    {
        Button = MessageBoxButton.YesNo
    };

    private readonly IMiretroConfig _miretroConfig;
    private readonly IVoiceManager _voiceManager;
    private readonly ISoundManager _soundManager;
    private readonly NetworkSettingsViewModel _networkSettings;
    private readonly NotificationsSettingsViewModel _notificationSettings;
    private readonly AudioSettingsViewModel _audioSettings;
    private readonly MiscSettingsViewModel _miscSettings;
    private readonly FontsSettingsViewModel _fontsSettings;
    /// <summary>
    /// Set to true only at the end of ApplyChanges and never cleared in this class; Dispose reads
    /// it to decide whether unsaved audio edits still need reverting.
    /// </summary>
    private bool _savedSuccessfully = false;

    /// <summary>
    /// This is the OR of all five children's flags, recomputed in UpdateHasUnsavedChanges; it gates
    /// CanApplyChanges and the prompt in Cancel.
    /// </summary>
    [ObservableProperty]
    private bool _hasUnsavedChanges = false;

    /// <summary>
    /// Kept equal to the overlay's IsVisible by the handler added in the constructor.
    /// </summary>
    [ObservableProperty]
    private bool _overlayVisible;

    public SettingsWindowViewModel(IMiretroConfig miretroConfig, IVoiceManager voiceManager,
        ISoundManager soundManager)
    {
        _miretroConfig = miretroConfig;
        _voiceManager = voiceManager;
        _soundManager = soundManager;
        // Every child is built over the same config instance; the notifications and audio children
        // also get the sound or voice manager.
        _networkSettings = new NetworkSettingsViewModel(miretroConfig);
        _notificationSettings = new NotificationsSettingsViewModel(soundManager, miretroConfig);
        _audioSettings = new AudioSettingsViewModel(voiceManager, miretroConfig);
        _miscSettings = new MiscSettingsViewModel(miretroConfig);
        _fontsSettings = new FontsSettingsViewModel(miretroConfig);

        // The order of this list is the order of the tabs; SelectedTab is then set to the first
        // entry, Network.
        Tabs = new ObservableCollection<TabViewModel>
        {
            new()
            {
                Header = "Network",
                ViewModel = _networkSettings
            },
            new()
            {
                Header = "Notifications",
                ViewModel = _notificationSettings
            },
            new()
            {
                Header = "Audio",
                ViewModel = _audioSettings
            },
            new()
            {
                Header = "Fonts",
                ViewModel = _fontsSettings
            },
            new()
            {
                Header = "Miscellaneous",
                ViewModel = _miscSettings
            },
        };

        SelectedTab = Tabs[0];

        MessageBoxOverlay.PropertyChanged += (_, e) =>
        {
            // Only IsVisible changes are forwarded; all other overlay property changes are
            // ignored.
            if (e.PropertyName == nameof(MessageBoxOverlay.IsVisible))
                OverlayVisible = MessageBoxOverlay.IsVisible;
        };

        // These subscriptions are the only way a child's edits reach HasUnsavedChanges, so a new
        // child needs the same subscription here and a matching removal in Dispose.
        _networkSettings.PropertyChanged += OnChildViewModelPropertyChanged;
        _audioSettings.PropertyChanged += OnChildViewModelPropertyChanged;
        _notificationSettings.PropertyChanged += OnChildViewModelPropertyChanged;
        _miscSettings.PropertyChanged += OnChildViewModelPropertyChanged;
        _fontsSettings.PropertyChanged += OnChildViewModelPropertyChanged;
    }

    public ObservableCollection<TabViewModel> Tabs { get; }

    [ObservableProperty]
    private TabViewModel _selectedTab;
    
    public void Dispose()
    {
        // Handlers are removed first, so property changes raised while the children dispose do not
        // call back into UpdateHasUnsavedChanges.
        _networkSettings.PropertyChanged -= OnChildViewModelPropertyChanged;
        _audioSettings.PropertyChanged -= OnChildViewModelPropertyChanged;
        _notificationSettings.PropertyChanged -= OnChildViewModelPropertyChanged;
        _miscSettings.PropertyChanged -= OnChildViewModelPropertyChanged;
        _fontsSettings.PropertyChanged -= OnChildViewModelPropertyChanged;

        _networkSettings.Dispose();
        _notificationSettings.Dispose();
        if (_audioSettings.HasUnsavedChanges && !_savedSuccessfully)
            _audioSettings.RevertChanges(); // Safety net for programmatic close; normal cancel goes through Cancel()
        // The audio child is disposed only after the revert check above, which needs it still
        // live.
        _audioSettings.Dispose();
        _miscSettings.Dispose();
        _fontsSettings.Dispose();
        MessageBoxOverlay.Dispose();
    }

    [RelayCommand]
    private async Task Cancel(ICloseable window)
    {
        // With nothing unsaved, the window closes at once with no prompt.
        if (HasUnsavedChanges)
        {
            MessageBoxOverlay.Button = MessageBoxButton.YesNo;
            var result = await MessageBoxOverlay.ShowAsync(
                "You have unsaved changes. Are you sure you want to discard them?", "UNSAVED CHANGES");
            // On No, the window stays open and all edits remain; on Yes, only the audio child is
            // told to revert before closing.
            if (result == MessageBoxResult.Yes)
            {
                _audioSettings.RevertChanges();
                // With a null window the audio changes are still reverted, but nothing is closed.
                window?.Close();
            }
        }
        else
        {
            window?.Close();
        }
    }

    [RelayCommand]
    private void Ok(ICloseable window)
    {
        // The method is called directly rather than through the command, so CanApplyChanges is
        // bypassed and the config is written and saved even when nothing changed.
        ApplyChanges();
        window.Close();
    }

    [RelayCommand(CanExecute = nameof(CanApplyChanges))]
    private void ApplyChanges()
    {
        // Capture before ApplyChanges clears flags
        var audioChanged = _audioSettings.HasUnsavedChanges;
        var fontsChanged = _fontsSettings.HasUnsavedChanges;

        // Null text fields are stored as empty strings.
        _miretroConfig.UserId = _networkSettings.QuamerioId ?? "";
        _miretroConfig.PasswordDecrypted = _networkSettings.QuamerioPassword ?? "";
        _miretroConfig.Name = _networkSettings.RealName ?? "";
        // The home airport is upper-cased invariantly, so "eddf" is stored as "EDDF".
        _miretroConfig.HomeAirport = _networkSettings.HomeAirport?.ToUpperInvariant() ?? "";
        // Device, backend and font selections are stored as null when nothing is selected.
        _miretroConfig.NotificationSoundsAudioDeviceId = _notificationSettings.SelectedAudioDevice?.Id;
        _miretroConfig.AlertPrivateMessage = _notificationSettings.AlertNewPrivateMessage;
        _miretroConfig.AlertRadioMessage = _notificationSettings.AlertRadioMessage;
        _miretroConfig.AlertDirectRadioMessage = _notificationSettings.AlertDirectRadioMessage;
        _miretroConfig.AlertNetworkBroadcast = _notificationSettings.AlertNetworkBroadcast;
        _miretroConfig.AlertSelcalNotification = _notificationSettings.AlertSelcalNotification;
        _miretroConfig.AlertDisconnected = _notificationSettings.AlertDisconnected;
        _miretroConfig.DisableAudioEffects = _audioSettings.DisableAudioEffects;
        _miretroConfig.SplitAudioChannels = _audioSettings.SplitAudioChannels;
        _miretroConfig.HfSquelchEnabled = _audioSettings.HfSquelchEnabled;
        _miretroConfig.IncomingAgcEnabled = _audioSettings.IncomingAgcEnabled;
        _miretroConfig.AudioBackend = _audioSettings.SelectedAudioBackend?.Name;
        _miretroConfig.CaptureDeviceId = _audioSettings.SelectedCaptureDevice?.Id;
        _miretroConfig.SpeakerDeviceId = _audioSettings.SelectedSpeakerDevice?.Id;
        _miretroConfig.HeadsetDeviceId = _audioSettings.SelectedHeadsetDevice?.Id;
        _miretroConfig.Com1Volume = _audioSettings.Com1Volume;
        _miretroConfig.Com2Volume = _audioSettings.Com2Volume;
        _miretroConfig.MicrophoneGain = _audioSettings.MicrophoneGain;
        _miretroConfig.AutomaticModeC = _miscSettings.AutomaticModeC;
        _miretroConfig.KeepVisible = _miscSettings.KeepVisible;
        _miretroConfig.ReleaseChannel = _miscSettings.ReleaseChannel;
        _miretroConfig.MessagesFontFamily = _fontsSettings.MessagesFontFamily?.FontFamily?.Name;
        _miretroConfig.MessagesFontSize = (double)_fontsSettings.MessagesFontSize;
        _miretroConfig.ControllerListFontFamily = _fontsSettings.ControllerListFontFamily?.FontFamily?.Name;
        _miretroConfig.ControllerListFontSize = (double)_fontsSettings.ControllerListFontSize;
        // One color is read from the fonts child for each MessageColorRole and stored in its own
        // config property.
        _miretroConfig.ServerMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.Server);
        _miretroConfig.IncomingPrivateMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.IncomingPrivate);
        _miretroConfig.OutgoingPrivateMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.OutgoingPrivate);
        _miretroConfig.IncomingRadioPrimaryMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.IncomingRadioPrimary);
        _miretroConfig.IncomingRadioSecondaryMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.IncomingRadioSecondary);
        _miretroConfig.OutgoingRadioMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.OutgoingRadio);
        _miretroConfig.BroadcastMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.Broadcast);
        _miretroConfig.WallopMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.Wallop);
        _miretroConfig.InfoMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.Info);
        _miretroConfig.NotesMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.Notes);
        _miretroConfig.WarningMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.Warning);
        _miretroConfig.ErrorMessageColor = _fontsSettings.GetMessageColor(MessageColorRole.Error);
        // Runs after every field above is written, so appearance is rebuilt from the new fonts and
        // colors.
        AppearanceResources.Apply(_miretroConfig);
        // Children apply only after their values have been copied into the config; the flags
        // captured above keep the pre-apply state.
        _networkSettings.ApplyChanges();
        _audioSettings.ApplyChanges();
        _notificationSettings.ApplyChanges();
        _miscSettings.ApplyChanges();
        _fontsSettings.ApplyChanges();
        // The config is saved once, after all fields and child applies.
        _miretroConfig.SaveConfig();
        // The voice manager is refreshed only after the save, and only if the audio tab had
        // changes.
        if (audioChanged)
            _voiceManager.UpdateAudioSettings();
        // Published for any change on the fonts tab, including font family and size, not only
        // colors.
        if (fontsChanged)
            EventBus.Instance.Publish(new MessageColorsChanged());
        // Reached only if nothing above throws; otherwise it stays false and Dispose will still
        // revert unsaved audio edits.
        _savedSuccessfully = true;
    }

    /// <summary>
    /// Re-queried whenever UpdateHasUnsavedChanges calls NotifyCanExecuteChanged.
    /// </summary>
    private bool CanApplyChanges() => HasUnsavedChanges;

    private void OnChildViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only changes to a child's flag matter here; ordinary field edits reach the parent
        // through the child's own flag.
        if (e.PropertyName == nameof(HasUnsavedChanges))
        {
            UpdateHasUnsavedChanges();
        }
    }

    private void UpdateHasUnsavedChanges()
    {
        // Recomputed from all five children rather than toggled. For example, if network and fonts
        // are both dirty and network then clears, the result stays true until fonts clears too.
        HasUnsavedChanges = _networkSettings.HasUnsavedChanges ||
                            _audioSettings.HasUnsavedChanges ||
                            _notificationSettings.HasUnsavedChanges ||
                            _miscSettings.HasUnsavedChanges ||
                            _fontsSettings.HasUnsavedChanges;

        // The command is not tied to HasUnsavedChanges, so it must be told explicitly that
        // CanApplyChanges may have changed.
        ApplyChangesCommand.NotifyCanExecuteChanged();
    }
}
