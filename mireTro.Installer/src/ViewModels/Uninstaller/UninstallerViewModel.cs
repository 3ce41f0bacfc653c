using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Io;
using mireTro.Installer.Ui.Controls;
using mireTro.Installer.ViewModels.Uninstaller.Steps;
using mireTro.Installer.Views.Uninstaller.Steps;

namespace mireTro.Installer.ViewModels.Uninstaller;

/// <summary>
/// Welcome, select plugin folders, uninstall, finish. CurrentStep is the welcome view itself and
/// then the step view models, which the window's data templates show.
/// </summary>
public partial class UninstallerViewModel : ObservableObject, IDisposable
{
    private readonly List<object> _steps;
    private readonly StepThree_UninstallViewModel _uninstall;

    [ObservableProperty] private bool _showOverlay;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(FinalStep))]
    private int _currentStepIndex;

    [ObservableProperty] private object _currentStep;

    public UninstallerViewModel()
    {
        MessageBox = new MessageBoxOverlayViewModel { Button = MessageBoxButton.Ok };
        var finish = new StepFour_FinishViewModel();
        _uninstall = new StepThree_UninstallViewModel(new StepTwo_SelectPluginsViewModel(), finish);
        // The order must match Steps and the indexes used in the command predicates: 2 is the
        // uninstall step, 3 the finish step.
        _steps = [new StepOne_Welcome(), _uninstall.Selection, _uninstall, finish];
        _currentStep = _steps[0];
        Steps =
        [
            new WizardStepViewModel { StepText = "Welcome", State = WizardStepState.Active },
            new WizardStepViewModel { StepText = "Select Plugins", State = WizardStepState.Inactive },
            new WizardStepViewModel { StepText = "Uninstall", State = WizardStepState.Inactive },
            new WizardStepViewModel { StepText = "Finish", State = WizardStepState.Inactive },
        ];

        // Back works only from steps 1 and 2, and never once an uninstall is running or has
        // finished.
        BackCommand = new RelayCommand(() => CurrentStepIndex--,
            () => CurrentStepIndex is > 0 and < 3 && !_uninstall.IsUninstalling && !_uninstall.IsComplete);
        // Continue passes the welcome and selection steps freely, leaves the uninstall step only
        // after completion, and is never enabled on the finish step.
        ContinueCommand = new RelayCommand(() => CurrentStepIndex++,
            () => CurrentStepIndex < 2 || (CurrentStepIndex == 2 && _uninstall.IsComplete));
        // Cancelling is blocked while files are being deleted and on the finish step, where Finish
        // exits instead.
        CancelWizardCommand = new AsyncRelayCommand(ConfirmCancel, () => !FinalStep && !_uninstall.IsUninstalling);
        FinishCommand = new RelayCommand(Exit);

        MessageBox.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MessageBoxOverlayViewModel.IsVisible))
                ShowOverlay = MessageBox.IsVisible;
        };
        // The predicates read the uninstall step's flags, which nothing else here observes, so
        // every change there refreshes them.
        _uninstall.PropertyChanged += OnUninstallPropertyChanged;
    }

    public ObservableCollection<WizardStepViewModel> Steps { get; }
    public MessageBoxOverlayViewModel MessageBox { get; }
    public bool IsExiting { get; private set; }
    public bool FinalStep => CurrentStepIndex == _steps.Count - 1;

    public RelayCommand BackCommand { get; }
    public RelayCommand ContinueCommand { get; }
    public AsyncRelayCommand CancelWizardCommand { get; }
    public RelayCommand FinishCommand { get; }

    internal async Task ConfirmCancel()
    {
        MessageBox.Button = MessageBoxButton.YesNo;
        if (await MessageBox.ShowAsync("Are you sure you want to cancel the uninstall?", "CANCEL UNINSTALL") == MessageBoxResult.Yes)
            Exit();
    }

    partial void OnCurrentStepIndexChanged(int value)
    {
        CurrentStep = _steps[value];
        for (var i = 0; i < Steps.Count; i++)
            Steps[i].State = i == value ? WizardStepState.Active : i < value ? WizardStepState.Completed : WizardStepState.Inactive;
        RefreshCommands();
    }

    private void OnUninstallPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        RefreshCommands();
        // A completed uninstall jumps straight to the finish step; Continue from step 2 reaches
        // the same index.
        if (e.PropertyName == nameof(StepThree_UninstallViewModel.IsComplete) && _uninstall.IsComplete)
            CurrentStepIndex = _steps.Count - 1;
    }

    private void RefreshCommands()
    {
        BackCommand.NotifyCanExecuteChanged();
        ContinueCommand.NotifyCanExecuteChanged();
        CancelWizardCommand.NotifyCanExecuteChanged();
    }

    private void Exit()
    {
        IsExiting = true;
        WizardLifetime.Quit();
    }

    public void Dispose() => MessageBox.Dispose();
}
