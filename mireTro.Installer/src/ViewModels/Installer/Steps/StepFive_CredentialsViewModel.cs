/*
 * Credentials step of the wizard. It prefills ID, password and name from the saved config and is
 * valid once all three are non-blank. On completion it writes them back to the config and copies
 * ID and password into the shared wizard state for later steps. Load and save failures are logged
 * and shown in the overlay instead of being thrown.
 */
using System;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Config;

namespace mireTro.Installer.ViewModels.Installer.Steps;

public partial class StepFive_CredentialsViewModel : ObservableObject, IStepViewModel
{
    private readonly IMiretroConfig _miretroConfig;
    private readonly WizardStateService _stateService;
    private readonly MessageBoxOverlayViewModel _messageBoxOverlay;

    public StepFive_CredentialsViewModel(WizardStateService stateService, MessageBoxOverlayViewModel messageBoxOverlay)
    {
        // Set first so the properties are non-null even if LoadConfig throws.
        _quamerioId = "";
        _quamerioPassword = "";
        _realName = "";
        _stateService = stateService;
        _messageBoxOverlay = messageBoxOverlay;
        _miretroConfig = new MiretroConfig();

        try
        {
            _miretroConfig.LoadConfig();
            QuamerioId = _miretroConfig.UserId;
            QuamerioPassword = _miretroConfig.PasswordDecrypted;
            RealName = _miretroConfig.Name;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to load mireTro config");
            // Not awaited because a constructor cannot await, so the message box opens in the
            // background.
            ShowErrorAsync(ex.Message);
        }

        CompleteCommand = new AsyncRelayCommand(HandleCompleteCommand);
    }

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    private string _quamerioId;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    private string _quamerioPassword;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    private string _realName;

    /// <summary>
    /// Whitespace-only input counts as missing. Each of the three properties raises a change for
    /// IsValid, which the installer uses to refresh Continue.
    /// </summary>
    public bool IsValid =>
        !string.IsNullOrWhiteSpace(QuamerioId) &&
        !string.IsNullOrWhiteSpace(QuamerioPassword) &&
        !string.IsNullOrWhiteSpace(RealName);

    public System.Windows.Input.ICommand CompleteCommand { get; }

    /// <summary>
    /// On a save failure the wizard state is left unchanged and the error is only shown, so the
    /// command still completes normally.
    /// </summary>
    private async Task HandleCompleteCommand()
    {
        try
        {
            _miretroConfig.UserId = QuamerioId;
            _miretroConfig.PasswordDecrypted = QuamerioPassword;
            _miretroConfig.Name = RealName;
            _miretroConfig.SaveConfig();

            _stateService.QuamerioCid = QuamerioId;
            _stateService.QuamerioPassword = QuamerioPassword;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to save mireTro config");
            await ShowErrorAsync(ex.Message);
        }
    }

    private async Task ShowErrorAsync(string? message)
    {
        _messageBoxOverlay.Button = MessageBoxButton.Ok;
        await _messageBoxOverlay.ShowAsync(message, "ERROR");
    }
}
