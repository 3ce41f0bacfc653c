/*
 * Collects a QUAMERIO ID and password, prefilled from the stored mireTro config when constructed.
 * On completion it saves both to that config and copies them into the shared WizardStateService
 * for later steps. Load and save failures are logged and shown in the shared overlay.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;
using System.Windows.Input;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Config;
using CommunityToolkit.Mvvm.Input;
using System.Threading.Tasks;
using Serilog;

namespace mireTro.Installer.ViewModels.CslInstaller.Steps;

public partial class CslCredentialsViewModel : ObservableObject, IStepViewModel
{
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    private string _quamerioId = "";

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsValid))]
    private string _quamerioPassword = "";

    private readonly IMiretroConfig _miretroConfig;
    private readonly WizardStateService _stateService;
    private readonly MessageBoxOverlayViewModel _messageBoxOverlay;

    /// <summary>
    /// Whitespace-only input counts as empty. Each field change re-raises this through the
    /// attributes above.
    /// </summary>
    public bool IsValid => !string.IsNullOrWhiteSpace(QuamerioId) && !string.IsNullOrWhiteSpace(QuamerioPassword);

    public ICommand CompleteCommand { get; }

    /// <summary>
    /// The config is saved before the state service is updated, so a failing SaveConfig leaves the
    /// state service unchanged. The exception is caught here, so the command completes normally and
    /// the host's Continue still advances.
    /// </summary>
    private async Task HandleCompleteCommand()
    {
        try
        {
            _miretroConfig.UserId = QuamerioId;
            _miretroConfig.PasswordDecrypted = QuamerioPassword;
            _miretroConfig.SaveConfig();
            _stateService.QuamerioCid = QuamerioId;
            _stateService.QuamerioPassword = QuamerioPassword;
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to save mireTro config");
            await ShowErrorAsync(e.Message);
        }
    }

    private async Task ShowErrorAsync(string message)
    {
        _messageBoxOverlay.Button = MessageBoxButton.Ok;
        await _messageBoxOverlay.ShowAsync(message, "ERROR");
    }

    public CslCredentialsViewModel(WizardStateService stateService, MessageBoxOverlayViewModel messageBoxOverlay)
    {
        _stateService = stateService;
        _messageBoxOverlay = messageBoxOverlay;
        // Each instance creates and loads its own config object rather than receiving one.
        _miretroConfig = new MiretroConfig();

        try
        {
            _miretroConfig.LoadConfig();
            // Assigning through the properties raises IsValid notifications, so stored credentials
            // can make the step valid at once.
            QuamerioId = _miretroConfig.UserId;
            QuamerioPassword = _miretroConfig.PasswordDecrypted;
        }
        catch (Exception e)
        {
            Log.Error(e, "Failed to load mireTro config");
            // A constructor can't await, so the error box is started without waiting for it to
            // close.
            ShowErrorAsync(e.Message);
        }

        CompleteCommand = new AsyncRelayCommand(HandleCompleteCommand);
    }
}
