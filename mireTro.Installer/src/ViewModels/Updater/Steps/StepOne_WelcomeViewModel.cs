/*
 * Runs the updater's welcome step. On construction it looks for an older desktop client install,
 * preselects its removal if one is found, and loads the embedded version and release notes. Each
 * change to the removal checkbox is copied into the shared wizard state. On completion it may ask
 * to relaunch with Administrator rights: Cancel quits the app, and a successful elevated relaunch
 * shuts this process down. ShouldAdvanceAfterComplete reports whether the wizard should move past
 * the step.
 */
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Io;

namespace mireTro.Installer.ViewModels.Updater.Steps;

public partial class StepOne_WelcomeViewModel : ObservableObject, IStepViewModel
{
    private readonly WizardStateService _stateService;
    private readonly MessageBoxOverlayViewModel _messageBoxOverlay;
    private readonly LegacyDesktopClientInstallation? _legacyInstall;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReleaseNotesHeading))]
    private string _releaseVersion = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasReleaseNotes))]
    [NotifyPropertyChangedFor(nameof(ShowReleaseNotesPlaceholder))]
    private string _releaseNotes = string.Empty;

    [ObservableProperty]
    private bool _canRemoveLegacyDesktopClient;

    [ObservableProperty]
    private string _legacyDesktopClientLocation = string.Empty;

    [ObservableProperty]
    private bool _removeLegacyDesktopClient;

    public StepOne_WelcomeViewModel(
        WizardStateService stateService,
        MessageBoxOverlayViewModel messageBoxOverlay,
        bool? initialRemoveLegacyDesktopClient = null)
    {
        _stateService = stateService;
        _messageBoxOverlay = messageBoxOverlay;
        // A null result leaves the removal option disabled, unchecked and with an empty location.
        _legacyInstall = LegacyDesktopClientCleaner.Detect();
        if (_legacyInstall is not null)
        {
            CanRemoveLegacyDesktopClient = true;
            LegacyDesktopClientLocation = _legacyInstall.DisplayPath;
            // Defaults to checked when the caller passes no preference. Setting it fires
            // OnRemoveLegacyDesktopClientChanged, so the wizard state is updated at once.
            RemoveLegacyDesktopClient = initialRemoveLegacyDesktopClient ?? true;
        }
        CompleteCommand = new AsyncRelayCommand(HandleCompleteAsync);
        LoadReleaseNotes();
    }

    public bool IsValid => true;

    public bool HasReleaseNotes => !string.IsNullOrWhiteSpace(ReleaseNotes);

    public bool ShowReleaseNotesPlaceholder => !HasReleaseNotes;

    public string ReleaseNotesStatusText => "No release notes were provided for this update.";

    /// <summary>
    /// For example, a ReleaseVersion of "2.1.0" gives "Release Notes for v2.1.0".
    /// </summary>
    public string ReleaseNotesHeading =>
        string.IsNullOrWhiteSpace(ReleaseVersion)
            ? "Release Notes"
            : $"Release Notes for v{ReleaseVersion}";

    public ICommand CompleteCommand { get; }

    public bool ShouldAdvanceAfterComplete => _shouldAdvanceAfterComplete;

    private bool _shouldAdvanceAfterComplete = true;

    private async Task HandleCompleteAsync()
    {
        // Reset on every run so an earlier cancel does not block advancing later.
        _shouldAdvanceAfterComplete = true;

        if (!RemoveLegacyDesktopClient || _legacyInstall is null)
        {
            return;
        }

        // If elevation seems unnecessary, the step completes and advances normally.
        if (!WindowsElevationHelper.LegacyRemovalLikelyRequiresElevation(_legacyInstall))
        {
            return;
        }

        _messageBoxOverlay.Button = MessageBoxButton.OkCancel;
        var result = await _messageBoxOverlay.ShowAsync(
            "Removing the legacy mireTro desktop client will likely require Administrator permission. " +
            "Select OK to relaunch as Administrator, or Cancel to quit the updater.",
            "ADMIN PERMISSION REQUIRED");

        // Any result other than Ok quits the updater. The flag is cleared so the step does not
        // advance during shutdown.
        if (result != MessageBoxResult.Ok)
        {
            _shouldAdvanceAfterComplete = false;
            if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime cancelDesktopLifetime)
            {
                cancelDesktopLifetime.Shutdown();
            }

            return;
        }

        // If the relaunch fails, the flag stays true and the wizard advances in this process.
        if (!WindowsElevationHelper.RelaunchCurrentProcessElevated(["--remove-legacy"]))
        {
            return;
        }

        // The elevated instance, started with "--remove-legacy", takes over, so this one exits.
        _shouldAdvanceAfterComplete = false;
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktopLifetime)
        {
            desktopLifetime.Shutdown();
        }
    }

    private void LoadReleaseNotes()
    {
        ReleaseVersion = EmbeddedPayload.Version;
        ReleaseNotes = ReleaseNotesMarkdownNormalizer.Normalize(EmbeddedPayload.ReadReleaseNotes()?.Trim());
    }

    /// <summary>
    /// This is the generated change hook for RemoveLegacyDesktopClient, and it keeps the wizard
    /// state in step with the checkbox.
    /// </summary>
    partial void OnRemoveLegacyDesktopClientChanged(bool value) => _stateService.RemoveLegacyDesktopClient = value;
}
