/*
 * Welcome step of the installer wizard, which shows the embedded release notes and offers to
 * remove a detected legacy desktop client. At construction it detects the legacy install once and
 * loads the version and notes from the embedded payload. The removal choice is copied into the
 * shared wizard state. When the step completes, it may ask for Administrator permission, relaunch
 * the process elevated or shut the app down. ShouldAdvanceAfterComplete then tells the wizard
 * whether to move on.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Io;

namespace mireTro.Installer.ViewModels.Installer.Steps;

public partial class StepOne_WelcomeViewModel : ObservableObject, IStepViewModel
{
    private readonly WizardStateService _stateService;
    private readonly MessageBoxOverlayViewModel _messageBoxOverlay;
    /// <summary>
    /// Null when no legacy client was found; the removal controls and the elevation prompt depend
    /// on it.
    /// </summary>
    private readonly LegacyDesktopClientInstallation? _legacyInstall;
    /// <summary>
    /// Set back to true at the start of each completion, and set to false only when the app is
    /// shutting down.
    /// </summary>
    private bool _shouldAdvanceAfterComplete = true;

    public StepOne_WelcomeViewModel(
        WizardStateService stateService,
        MessageBoxOverlayViewModel messageBoxOverlay,
        bool? initialRemoveLegacyDesktopClient = null)
    {
        _stateService = stateService;
        _messageBoxOverlay = messageBoxOverlay;
        _legacyInstall = LegacyDesktopClientCleaner.Detect();

        if (_legacyInstall != null)
        {
            CanRemoveLegacyDesktopClient = true;
            LegacyDesktopClientLocation = _legacyInstall.DisplayPath;
            // If the caller gives no preference, removal is selected by default.
            RemoveLegacyDesktopClient = initialRemoveLegacyDesktopClient ?? true;
        }

        CompleteCommand = new AsyncRelayCommand(HandleCompleteAsync);

        LoadReleaseNotes();
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ReleaseNotesHeading))]
    private string _releaseVersion = string.Empty;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasReleaseNotes))]
    [NotifyPropertyChangedFor(nameof(ShowReleaseNotesPlaceholder))]
    private string _releaseNotes = string.Empty;

    [ObservableProperty] private bool _canRemoveLegacyDesktopClient;

    [ObservableProperty] private string _legacyDesktopClientLocation = string.Empty;

    [ObservableProperty] private bool _removeLegacyDesktopClient;

    /// <summary>
    /// The generated setter calls this only when the value changes, so the wizard's shared state
    /// follows the checkbox.
    /// </summary>
    partial void OnRemoveLegacyDesktopClientChanged(bool value)
    {
        _stateService.RemoveLegacyDesktopClient = value;
    }

    public bool IsValid => true;

    public bool HasReleaseNotes => !string.IsNullOrWhiteSpace(ReleaseNotes);

    public bool ShowReleaseNotesPlaceholder => !HasReleaseNotes;

    public string ReleaseNotesStatusText => "No release notes were provided for this release.";

    /// <summary>
    /// An empty version gives "Release Notes"; a version of "1.2" gives "Release Notes for v1.2".
    /// </summary>
    public string ReleaseNotesHeading => string.IsNullOrWhiteSpace(ReleaseVersion)
        ? "Release Notes"
        : $"Release Notes for v{ReleaseVersion}";

    public System.Windows.Input.ICommand CompleteCommand { get; }

    public bool ShouldAdvanceAfterComplete => _shouldAdvanceAfterComplete;

    private async Task HandleCompleteAsync()
    {
        _shouldAdvanceAfterComplete = true;

        // Returns with advance still true when removal isn't chosen, nothing was detected, or
        // elevation seems unnecessary.
        if (!RemoveLegacyDesktopClient ||
            _legacyInstall == null ||
            !WindowsElevationHelper.LegacyRemovalLikelyRequiresElevation(_legacyInstall))
        {
            return;
        }

        _messageBoxOverlay.Button = MessageBoxButton.OkCancel;
        var result = await _messageBoxOverlay.ShowAsync(
            "Removing the legacy mireTro desktop client will likely require Administrator permission. " +
            "Select OK to relaunch as Administrator, or Cancel to quit setup.",
            "ADMIN PERMISSION REQUIRED");

        // Any answer other than OK quits setup instead of continuing without permission.
        if (result != MessageBoxResult.Ok)
        {
            _shouldAdvanceAfterComplete = false;
            if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime
                desktop)
            {
                desktop.Shutdown();
            }
            return;
        }

        // If the elevated relaunch fails, the step returns with advance still true, so the wizard
        // carries on in this process.
        if (!WindowsElevationHelper.RelaunchCurrentProcessElevated("--remove-legacy"))
        {
            return;
        }

        // After a successful relaunch, the elevated copy handles removal via the flag, so this
        // instance stops advancing and exits.
        _shouldAdvanceAfterComplete = false;

        if (Avalonia.Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime
            desktopApp)
        {
            desktopApp.Shutdown();
        }
    }

    private void LoadReleaseNotes()
    {
        ReleaseVersion = EmbeddedPayload.Version;
        // Missing notes reach the normalizer as null. Whitespace-only results make HasReleaseNotes
        // false and show the placeholder.
        ReleaseNotes = ReleaseNotesMarkdownNormalizer.Normalize(EmbeddedPayload.ReadReleaseNotes()?.Trim());
    }
}
