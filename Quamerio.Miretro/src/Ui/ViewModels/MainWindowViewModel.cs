/*
 * Backs the main window: it mirrors simulator and network state received from the event bus into
 * bindable properties and turns button presses into calls on the simulator adapter, the network
 * manager and the settings window. The constructor seeds state from config and the adapter, then
 * registers event-bus subscriptions whose handles are kept in fields and released in Dispose.
 * Connection flags feed derived properties such as button text and enabled states through the
 * generated change hooks at the end of the class. Three overlays, the message box, the connect
 * dialog and the update notice, share one ShowOverlay flag that is recomputed whenever any of them
 * changes visibility.
 */
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Networking.Aircraft;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Networking.XplaneAdapter.Types;
using Quamerio.Miretro.Shared.MessageBox;
using Quamerio.Miretro.Sounds;
using Quamerio.Miretro.Ui;
using Quamerio.Miretro.Ui.Connect;
using Quamerio.Miretro.Ui.MessagesArea;
using Quamerio.Miretro.Ui.Services;
using Quamerio.Miretro.Ui.Update;
using Quamerio.Miretro.Voice;

namespace Quamerio.Miretro.Ui.ViewModels;

public partial class MainWindowViewModel : ObservableViewModelBase, IDisposable
{
    /// <summary>
    /// Subscription handles returned by EventBus.Subscribe; Dispose releases each one so the bus
    /// stops calling into this instance.
    /// </summary>
    private readonly IDisposable? _simDataSubscription;
    private readonly IDisposable? _simConnectionSubscription;
    private readonly IDisposable? _networkConnectedSubscription;
    private readonly IDisposable? _networkDisconnectedSubscription;
    private readonly IDisposable? _networkConnectionStateSubscription;
    private readonly IDisposable? _replayModeSubscription;
    private readonly IDisposable? _downloadModelSetSubscription;

    private readonly IWindowFactory _windowFactory;
    private readonly IWindowLocationService _windowLocationService;
    private readonly ConnectDialogViewModel _connectDialogViewModel;
    private readonly IVoiceManager _voiceManager;
    private readonly INetworkManager _networkManager;
    private readonly IXplaneAdapter _xplaneAdapter;
    private readonly INetworkAircraftManager _networkAircraftManager;
    private readonly IUserAircraftManager _userAircraftManager;
    private readonly ISoundManager _soundManager;
    private readonly IMiretroConfig _miretroConfig;

    /// <summary>
    /// The toolkit generates a public property for each of these fields; the partial On...Changed
    /// methods below run after a value actually changes, not when the same value is assigned again.
    /// </summary>
    [ObservableProperty]
    private bool _isNetworkConnected;

    [ObservableProperty]
    private bool _isNetworkConnecting;

    [ObservableProperty]
    [NotNull]
    private string? _connectButtonText = "CONNECT";

    [ObservableProperty]
    [NotNull]
    private string? _connectedCallsign = string.Empty;

    [ObservableProperty]
    private bool _isSimConnected;

    [ObservableProperty]
    private bool _isModeC;

    [ObservableProperty]
    private bool _isIdenting;

    [ObservableProperty]
    private bool _showOverlay;

    [ObservableProperty]
    private bool _replayModeEnabled;

    [ObservableProperty]
    private bool _keepVisible;

    /// <summary>
    /// A single message box is shared by every prompt, so each caller sets Button itself before
    /// ShowAsync; it starts out as Ok.
    /// </summary>
    public MessageBoxOverlayViewModel MessageBoxOverlay { get; } = new()
    {
        Button = MessageBoxButton.Ok,
    };

    public UpdateAvailableOverlayViewModel UpdateAvailableOverlay { get; } = new();

    public MainWindowViewModel(
        IWindowLocationService windowLocationService,
        IXplaneAdapter xplaneAdapter,
        INetworkManager networkManager,
        IWindowFactory windowFactory,
        IVoiceManager voiceManager,
        INetworkAircraftManager networkAircraftManager,
        IUserAircraftManager userAircraftManager,
        ISoundManager soundManager,
        IMiretroConfig miretroConfig,
        ConnectDialogViewModel connectDialogViewModel)
    {
        _windowLocationService = windowLocationService;
        _xplaneAdapter = xplaneAdapter;
        _networkManager = networkManager;
        _windowFactory = windowFactory;
        _voiceManager = voiceManager;
        _networkAircraftManager = networkAircraftManager;
        _userAircraftManager = userAircraftManager;
        _soundManager = soundManager;
        _miretroConfig = miretroConfig;

        _connectDialogViewModel = connectDialogViewModel;
        // The connect dialog asks for confirmation through this overlay, and only a Yes answer
        // counts as true.
        _connectDialogViewModel.ConfirmConnectAsync = async (message, title) =>
        {
            MessageBoxOverlay.Button = MessageBoxButton.YesNo;
            return await MessageBoxOverlay.ShowAsync(message, title) == MessageBoxResult.Yes;
        };

        // Only hooked when the app runs with a classic desktop lifetime whose window list raises
        // change notifications; Dispose checks the same condition to unhook it.
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { Windows: INotifyCollectionChanged windows })
        {
            windows.CollectionChanged += OnWindowCollectionChanged;
        }

        MessageBoxOverlay.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MessageBoxOverlay.IsVisible))
            {
                RefreshShowOverlay();
            }
        };

        _connectDialogViewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(_connectDialogViewModel.IsVisible))
            {
                RefreshShowOverlay();
            }
        };

        UpdateAvailableOverlay.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(UpdateAvailableOverlay.IsVisible))
            {
                RefreshShowOverlay();
            }
        };

        // Initial values come from config and the adapter, because the subscriptions below only
        // report later changes.
        KeepVisible = _miretroConfig.KeepVisible;
        IsSimConnected = _xplaneAdapter.IsXplaneConnected;

        // Published before any of the subscriptions below are registered.
        EventBus.Instance.Publish(new ClientSessionStarted());

        _simDataSubscription = EventBus.Instance.Subscribe<SimDataChanged>(sim =>
        {
            UiThread.Run(() =>
            {
                IsIdenting = sim.Data.IsTransponderIdenting;
                // IsModeC is true for raw mode values of 2 and above.
                IsModeC = sim.Data.TransponderMode >= 2;
            });
        });

        _simConnectionSubscription = EventBus.Instance.Subscribe<SimConnectionStateChanged>(state =>
        {
            UiThread.Run(() =>
            {
                IsSimConnected = state.Connected;

                // Losing the simulator also clears network and transponder state, and setting
                // IsNetworkConnected to false resets the button text through its change hook.
                if (!state.Connected)
                {
                    IsNetworkConnected = false;
                    ConnectedCallsign = string.Empty;
                    IsModeC = false;
                    IsIdenting = false;
                }
            });
        });

        _networkConnectedSubscription = EventBus.Instance.Subscribe<NetworkConnected>(e =>
        {
            UiThread.Run(() =>
            {
                IsNetworkConnected = true;
                // A tower-view session shows the fixed label instead of the callsign.
                ConnectedCallsign = e.IsTowerView ? "TOWER VIEW" : e.Callsign;
            });
        });

        _networkDisconnectedSubscription = EventBus.Instance.Subscribe<NetworkDisconnected>(_ =>
        {
            UiThread.Run(() =>
            {
                IsNetworkConnected = false;
                ConnectedCallsign = string.Empty;
            });
        });

        _networkConnectionStateSubscription = EventBus.Instance.Subscribe<NetworkConnectionStateChanged>(e =>
        {
            UiThread.Run(() =>
            {
                // Every status other than Connecting clears the flag, so the button leaves its
                // CONNECTING text.
                IsNetworkConnecting = e.Status == NetworkConnectionStatus.Connecting;
            });
        });

        _replayModeSubscription = EventBus.Instance.Subscribe<ReplayModeEnabledChanged>(OnReplayModeEnabledChanged);

        _downloadModelSetSubscription = EventBus.Instance.Subscribe<AskToDownloadModelSet>(OnAskToDownloadModelSet);
    }

    public ConnectDialogViewModel ConnectDialogOverlay => _connectDialogViewModel;

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so the button is enabled whenever the network is connected
    /// (so the user can disconnect), or otherwise when the simulator is connected and no attempt is
    /// in progress; for example, network connected with the simulator down gives true.
    /// </summary>
    public bool IsConnectButtonEnabled
    {
        get { return IsNetworkConnected || IsSimConnected && !IsNetworkConnecting; }
    }

    public bool IsConnectedCallsignVisible
    {
        get { return IsNetworkConnected && !string.IsNullOrWhiteSpace(ConnectedCallsign); }
    }

    /// <summary>
    /// MODE C and IDENT act on the simulator's transponder, so they need the simulator link.
    /// </summary>
    public bool IsTransponderEnabled => IsSimConnected;

    /// <summary>
    /// When null, OpenFlightPlanWebsite does nothing.
    /// </summary>
    internal ILauncher? Launcher { get; set; }

    [RelayCommand]
    private void ConnectToNetwork()
    {
        // The same command disconnects when already connected, so the button doubles as the
        // disconnect button.
        if (IsNetworkConnected)
        {
            _networkManager.Disconnect();

            return;
        }

        // Replay mode blocks a new connection with an error notice and sound instead of opening
        // the dialog.
        if (ReplayModeEnabled)
        {
            EventBus.Instance.Notify("You cannot connect to the network while Replay Mode is enabled.", MessageType.Error);
            _soundManager.Play(SoundEvent.Error);

            return;
        }

        ConnectDialogOverlay.IsVisible = true;
    }

    [RelayCommand]
    private void TriggerIdent()
    {
        _xplaneAdapter.TriggerTransponderIdent();
    }

    [RelayCommand]
    private void ToggleModeC()
    {
        // Acts as a toggle: when mode C is showing it asks for On, otherwise for ModeC.
        _xplaneAdapter.SetTransponderMode(IsModeC ? TransponderMode.On : TransponderMode.ModeC);
    }

    [RelayCommand]
    private void OpenFlightPlanWebsite()
    {
        Launcher?.LaunchUriAsync(new Uri("https://my.quamerio.net/pilots/flightplan"));
    }

    [RelayCommand]
    private async Task OpenSettingsWindow()
    {
        // Needs a desktop lifetime with a main window to own the modal dialog; without one the
        // command returns silently.
        if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
        {
            return;
        }

        if (lifetime.MainWindow == null)
        {
            return;
        }

        var dialog = _windowFactory.CreateSettingsWindow();
        await dialog.ShowDialog(lifetime.MainWindow);

        // KeepVisible is read from config again once the dialog closes so the bound value matches
        // what is stored.
        KeepVisible = _miretroConfig.KeepVisible;
    }

    [RelayCommand]
    private async Task InitializeWindow(CancellationToken e)
    {
        // Only runs when config reports that setup is required; the user gets a Yes/No prompt and
        // the settings window opens only on Yes.
        if (_miretroConfig.IsConfigRequired)
        {
            if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime lifetime)
            {
                return;
            }

            if (lifetime.MainWindow == null)
            {
                return;
            }

            MessageBoxOverlay.Button = MessageBoxButton.YesNo;
            var riskResult = await MessageBoxOverlay.ShowAsync("It looks like this is your first time running mireTro on this computer. Some configuration is required before you can connect to the network. Would you like to configure mireTro now?", "FIRST TIME");

            if (riskResult != MessageBoxResult.Yes)
            {
                return;
            }

            var dialog = _windowFactory.CreateSettingsWindow();
            await dialog.ShowDialog(lifetime.MainWindow);

            KeepVisible = _miretroConfig.KeepVisible;
        }
    }

    public void UpdatePosition(Window window)
    {
        // A null window is ignored rather than passed to the location service.
        if (window == null)
        {
            return;
        }

        _windowLocationService.Update(window);
    }

    public void RestorePosition(Window window)
    {
        if (window == null)
        {
            return;
        }

        _windowLocationService.Restore(window);
    }

    private void RefreshShowOverlay()
    {
        // True if any overlay is visible; for example, with the connect dialog hidden and the
        // message box shown it gives true.
        ShowOverlay = ConnectDialogOverlay.IsVisible || MessageBoxOverlay.IsVisible || UpdateAvailableOverlay.IsVisible;
    }

    private void OnWindowCollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        RefreshShowOverlay();
    }

    private void OnReplayModeEnabledChanged(ReplayModeEnabledChanged e)
    {
        // Bus events may arrive on another thread, so the handler re-posts itself to the UI thread
        // and runs the rest only there.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => OnReplayModeEnabledChanged(e));

            return;
        }

        ReplayModeEnabled = e.Enabled;

        // Turning replay mode on while connected forces a disconnect, with an error notice and
        // sound first.
        if (_networkManager.IsConnected && e.Enabled)
        {
            EventBus.Instance.Notify("You have been disconnected from the network because Replay Mode is enabled.", MessageType.Error);
            _soundManager.Play(SoundEvent.Error);
            _networkManager.Disconnect();
        }
    }

    private void OnAskToDownloadModelSet(AskToDownloadModelSet e)
    {
    }

    partial void OnIsNetworkConnectedChanged(bool value)
    {
        IsNetworkConnecting = false;
        ConnectButtonText = value ? "DISCONNECT" : "CONNECT";
        OnPropertyChanged(nameof(IsConnectButtonEnabled));
        OnPropertyChanged(nameof(IsConnectedCallsignVisible));
    }

    partial void OnIsNetworkConnectingChanged(bool value)
    {
        // CONNECTING takes precedence; otherwise the text follows IsNetworkConnected, e.g.
        // connecting becomes false while connected gives DISCONNECT.
        ConnectButtonText = value ? "CONNECTING" : (IsNetworkConnected ? "DISCONNECT" : "CONNECT");
        OnPropertyChanged(nameof(IsConnectButtonEnabled));
    }

    partial void OnConnectedCallsignChanged(string value)
    {
        // The callsign's visibility depends on both the text and the connected flag, so either
        // change raises it.
        OnPropertyChanged(nameof(IsConnectedCallsignVisible));
    }

    partial void OnIsSimConnectedChanged(bool value)
    {
        // Both derived properties read IsSimConnected, so their bindings must be told when it
        // changes.
        OnPropertyChanged(nameof(IsConnectButtonEnabled));
        OnPropertyChanged(nameof(IsTransponderEnabled));
    }

    public void Dispose()
    {
        // Mirrors the constructor's condition so the handler is removed from the same window
        // collection it was added to.
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime { Windows: INotifyCollectionChanged windows })
        {
            windows.CollectionChanged -= OnWindowCollectionChanged;
        }
        MessageBoxOverlay.Dispose();
        // The handles are nullable, so each is disposed with ?. instead of assuming Subscribe
        // returned one.
        _simDataSubscription?.Dispose();
        _simConnectionSubscription?.Dispose();
        _networkConnectedSubscription?.Dispose();
        _networkDisconnectedSubscription?.Dispose();
        _networkConnectionStateSubscription?.Dispose();
        _replayModeSubscription?.Dispose();
        _downloadModelSetSubscription?.Dispose();
    }
}
