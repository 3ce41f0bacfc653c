/*
 * Drives a seven-step installer wizard. Each step view gets a view model that shares one
 * WizardStateService and one message box overlay. The current index is mirrored into the step
 * indicator states and decides when Back, Continue, Cancel and Quit are available. Continue runs
 * the current step's CompleteCommand and moves forward only if that step opts in. Navigation
 * passes over skippable steps, and once installation is done it no longer reaches indexes below 4.
 * Each index change re-subscribes to the new step view model, whose property changes refresh the
 * commands and auto-advance the install and CSL steps.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Io;
using mireTro.Installer.Ui.Controls;
using mireTro.Installer.ViewModels.Installer;
using mireTro.Installer.ViewModels.Installer.Steps;
using mireTro.Installer.Views.Installer.Steps;

namespace mireTro.Installer.ViewModels.Installer;

public partial class InstallerViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Step views in wizard order. Elsewhere indexes 3 (install), 4 and 5 (CSL) are checked by
    /// number, so reordering this list means updating those checks.
    /// </summary>
    private readonly List<UserControl> _steps;
    /// <summary>
    /// Set once the install step finishes and never cleared. From then on CanVisit rejects every
    /// index below 4, so neither direction of navigation returns to the first four steps.
    /// </summary>
    private bool _installCompleted;
    /// <summary>
    /// Detaches the handler from the previous step view model. It is replaced on every index change
    /// so only the current step's events are handled.
    /// </summary>
    private IDisposable? _currentStepSubscription;

    // These need to be public cause avalonia needs access to them
    [ObservableProperty]
    private bool _showOverlay;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsQuitButtonVisible))]
    private UserControl _currentStep;

    /// <summary>
    /// Changing this runs OnCurrentStepIndexChanged. GoBack and GoForward set it before
    /// CurrentStep, so the two stay in step.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsQuitButtonVisible))]
    private int _currentStepIndex;

    /// <summary>
    /// Parallel to _steps by position: entry i is the indicator for step i.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<WizardStepViewModel> _stepStates;

    /// <summary>
    /// Set by Exit just before WizardLifetime.Quit is called.
    /// </summary>
    public bool IsExiting { get; private set; }

    public MessageBoxOverlayViewModel MessageBoxOverlay { get; }

    public InstallerViewModel(bool? initialRemoveLegacyDesktopClient = null)
    {
        // One overlay is shared by this class and every step, so each caller sets Button before
        // ShowAsync rather than relying on the last value.
        MessageBoxOverlay = new MessageBoxOverlayViewModel
        {
            Button = MessageBoxButton.Ok,
        };
        // A single instance is passed to every step view model, so values written by one step are
        // readable by later steps.
        var wizardState = new WizardStateService();
        // Create steps with shared state service
        _steps =
        [
            new StepOne_Welcome(
                new StepOne_WelcomeViewModel(wizardState, MessageBoxOverlay, initialRemoveLegacyDesktopClient)
            ),
            new StepTwo_LocateXplane(new StepTwo_LocateXplaneViewModel(wizardState, MessageBoxOverlay)),
            new StepThree_PickDestination(new StepThree_DestinationViewModel(wizardState, MessageBoxOverlay)),
            new StepFour_Install(new StepFour_InstallViewModel(wizardState, MessageBoxOverlay)),
            new StepFive_Credentials(new StepFive_CredentialsViewModel(wizardState, MessageBoxOverlay)),
            new StepSix_CSL(new StepSix_CslViewModel(wizardState, MessageBoxOverlay)),
            new StepSeven_Finish(),
        ];

        // These assign backing fields, so OnCurrentStepIndexChanged does not run here. That is why
        // the constructor subscribes to the first step explicitly at its end.
        _currentStepIndex = 0;
        _currentStep = _steps[_currentStepIndex];

        // Initialize step states
        _stepStates =
        [
            new WizardStepViewModel { StepText = "Welcome", State = WizardStepState.Active },
            new WizardStepViewModel { StepText = "Locate X-Plane", State = WizardStepState.Inactive },
            new WizardStepViewModel { StepText = "Pick Install Location", State = WizardStepState.Inactive },
            new WizardStepViewModel { StepText = "Install", State = WizardStepState.Inactive },
            new WizardStepViewModel { StepText = "QUAMERIO Credentials", State = WizardStepState.Inactive },
            new WizardStepViewModel { StepText = "Install CSL Package", State = WizardStepState.Inactive },
            new WizardStepViewModel { StepText = "Finish", State = WizardStepState.Inactive },
        ];

        BackCommand = new RelayCommand(GoBack, CanGoBack);
        ContinueCommand = new AsyncRelayCommand(ExecuteContinue, CanContinue);
        // Cancel is enabled on every step but the last, and Quit only on the last, so exactly one
        // of them is available at a time.
        CancelCommand = new AsyncRelayCommand(ConfirmCancel, () => CurrentStepIndex < _steps.Count - 1);
        QuitCommand = new RelayCommand(Exit, () => CurrentStepIndex == _steps.Count - 1);

        // Keeps ShowOverlay equal to the overlay's visibility, so the view can show or hide it
        // through this view model.
        MessageBoxOverlay.PropertyChanged += (_, e) =>
        {
            switch (e.PropertyName)
            {
                case nameof(MessageBoxOverlay.IsVisible):
                    ShowOverlay = MessageBoxOverlay.IsVisible;
                    break;
            }
        };

        SubscribeToCurrentStepViewModel();
    }

    /// <summary>
    /// Same condition as QuitCommand. It is re-raised whenever CurrentStep or CurrentStepIndex
    /// changes.
    /// </summary>
    public bool IsQuitButtonVisible => CurrentStepIndex == _steps.Count - 1;

    public RelayCommand BackCommand { get; }
    public AsyncRelayCommand ContinueCommand { get; }
    public AsyncRelayCommand CancelCommand { get; }
    public RelayCommand QuitCommand { get; }

    /// <summary>
    /// Runs the action and turns any exception into an OK message box with the given title; onError
    /// runs before the box is shown. An exception thrown by ShowAsync itself is not caught here.
    /// </summary>
    private async Task TryExecuteAsync(
        Func<Task> action,
        string title = "ERROR",
        Action<Exception>? onError = null
    )
    {
        try
        {
            await action();
        }
        catch (Exception ex)
        {
            onError?.Invoke(ex);
            MessageBoxOverlay.Button = MessageBoxButton.Ok;
            await MessageBoxOverlay.ShowAsync(ex.Message, title);
        }
    }

    /// <summary>
    /// Answering Yes exits the wizard; any other answer leaves it where it is.
    /// </summary>
    internal async Task ConfirmCancel() =>
        await TryExecuteAsync(async () =>
        {
            MessageBoxOverlay.Button = MessageBoxButton.YesNo;
            if (
                await MessageBoxOverlay.ShowAsync(
                    "Are you sure you want to cancel the installation?",
                    "CANCEL INSTALLATION"
                ) == MessageBoxResult.Yes
            )
            {
                Exit();
            }
        });

    /// <summary>
    /// A step is completed only when its view model reports IsValid, and its CompleteCommand runs
    /// only if CanExecute allows it. If the command throws, GoForward is skipped and the error
    /// appears under INSTALLATION FAILED.
    /// </summary>
    private async Task ExecuteContinue() =>
        await TryExecuteAsync(
            async () =>
            {
                var currentStep = _steps[CurrentStepIndex];
                if (currentStep.DataContext is IStepViewModel vm && vm.IsValid)
                {
                    var command = vm.CompleteCommand;
                    if (command != null && command.CanExecute(null))
                    {
                        // Handle both async and sync commands
                        if (command is IAsyncRelayCommand asyncCommand)
                        {
                            await asyncCommand.ExecuteAsync(null);
                        }
                        else
                        {
                            command.Execute(null);
                        }
                    }

                    // Advance only if the VM opts in
                    if (vm.ShouldAdvanceAfterComplete)
                    {
                        // Completing from the install step marks installation done before
                        // GoForward, so from then on the earlier steps can no longer be visited.
                        if (CurrentStepIndex == 3)
                        {
                            _installCompleted = true;
                        }
                        GoForward();
                    }
                }
            },
            "INSTALLATION FAILED"
        );

    /// <summary>
    /// Disposing first guarantees that at most one step view model feeds
    /// OnStepViewModelPropertyChanged.
    /// </summary>
    private void SubscribeToCurrentStepViewModel()
    {
        // Unsubscribe from previous step
        _currentStepSubscription?.Dispose();
        _currentStepSubscription = null;

        var currentStep = _steps[CurrentStepIndex];
        if (
            currentStep.DataContext is IStepViewModel stepViewModel
            && stepViewModel is System.ComponentModel.INotifyPropertyChanged npc
        )
        {
            // Only view models that implement both IStepViewModel and INotifyPropertyChanged are
            // watched; other steps get no subscription.
            npc.PropertyChanged += OnStepViewModelPropertyChanged;
            _currentStepSubscription = new ActionDisposable(() =>
                npc.PropertyChanged -= OnStepViewModelPropertyChanged
            );
        }
    }

    private void OnStepViewModelPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Update command states when progress/installation states change
        if (e.PropertyName == nameof(StepFour_InstallViewModel.IsInstalling) || e.PropertyName == nameof(StepSix_CslViewModel.IsDownloading))
        {
            BackCommand.NotifyCanExecuteChanged();
            ContinueCommand.NotifyCanExecuteChanged();
        }
        // Update command states when validation state changes
        else if (e.PropertyName == nameof(IStepViewModel.IsValid))
        {
            ContinueCommand.NotifyCanExecuteChanged();

            // Auto-advance when the install step completes successfully
            if (CurrentStepIndex == 3 && sender is IStepViewModel vm && vm.IsValid)
            {
                _ = AutoAdvanceAsync();
            }

            // Auto-advance from CSL download step when download completes
            if (CurrentStepIndex == 5 && sender is StepSix_CslViewModel cslViewModel && cslViewModel.DownloadComplete)
            {
                _ = AutoAdvanceAsync();
            }
        }
    }

    /// <summary>
    /// Waits 800 ms, then advances unless ContinueCommand is still running; that check avoids a
    /// second step change if a manual Continue is in progress. It sets _installCompleted whichever
    /// step called it.
    /// </summary>
    private async Task AutoAdvanceAsync()
    {
        await Task.Delay(800);
        if (!ContinueCommand.IsRunning)
        {
            _installCompleted = true;
            GoForward();
        }
    }


    /// <summary>
    /// Runs its action on the first Dispose only; later calls do nothing, so a handler is never
    /// removed twice.
    /// </summary>
    private class ActionDisposable : IDisposable
    {
        private readonly Action _action;
        private bool _disposed;

        public ActionDisposable(Action action) => _action = action;

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }

            _disposed = true;
            _action();
        }
    }

    /// <summary>
    /// Back is disabled when no visitable earlier step exists: at the start, or after install where
    /// the previous step is below 4. It is also disabled while the install is running or complete,
    /// and while the CSL download runs.
    /// </summary>
    private bool CanGoBack()
    {
        if (GetPreviousIndex(CurrentStepIndex) < 0)
        {
            return false;
        }

        // Disable back button during installation
        if (_steps[CurrentStepIndex].DataContext is StepFour_InstallViewModel installVm)
        {
            if (installVm.IsInstalling || installVm.InstallComplete)
            {
                return false;
            }
        }

        // Disable back button during CSL download
        if (_steps[CurrentStepIndex].DataContext is StepSix_CslViewModel cslVm)
        {
            if (cslVm.IsDownloading)
            {
                return false;
            }
        }

        return true;
    }

    private bool CanContinue()
    {
        // Continue is false on the last step: from 6, GetNextIndex returns 7, which equals the
        // step count. It is always false on index 3, which is left only by auto-advance. On index
        // 5 it needs a valid, non-downloading step; otherwise it follows the step's IsValid.
        if (CurrentStepIndex >= _steps.Count)
        {
            return false;
        }

        if (GetNextIndex(CurrentStepIndex) >= _steps.Count)
        {
            return false;
        }

        // Prevent manual advancement from the install step
        if (CurrentStepIndex == 3)
        {
            return false;
        }

        // Prevent manual advancement from the CSL download step
        if (CurrentStepIndex == 5)
        {
            if (_steps[CurrentStepIndex].DataContext is StepSix_CslViewModel cslVm)
            {
                return cslVm.IsValid && !cslVm.IsDownloading;
            }
        }

        if (_steps[CurrentStepIndex].DataContext is IStepViewModel vm)
        {
            return vm.IsValid;
        }

        // If step doesn't implement IStepViewModel, allow continuing (backwards compatibility)
        return true;
    }

    /// <summary>
    /// Used after an index change, because all four commands depend on the index.
    /// </summary>
    private void RefreshCommandStates()
    {
        BackCommand.NotifyCanExecuteChanged();
        ContinueCommand.NotifyCanExecuteChanged();
        CancelCommand.NotifyCanExecuteChanged();
        QuitCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Generated hook run when the index actually changes. It updates the indicators, re-queries
    /// the commands and rewires the subscription to the new step.
    /// </summary>
    partial void OnCurrentStepIndexChanged(int value)
    {
        UpdateStepStates(value);
        RefreshCommandStates();
        SubscribeToCurrentStepViewModel();
    }

    /// <summary>
    /// Example: with currentIndex 2, entries 0 and 1 become Completed, 2 Active and 3 to 6
    /// Inactive. A skipped step before the current one is shown as Completed too.
    /// </summary>
    private void UpdateStepStates(int currentIndex)
    {
        for (var i = 0; i < StepStates.Count; i++)
        {
            if (i == currentIndex)
            {
                StepStates[i].State = WizardStepState.Active;
            }
            else if (i < currentIndex)
            {
                StepStates[i].State = WizardStepState.Completed;
            }
            else
            {
                StepStates[i].State = WizardStepState.Inactive;
            }
        }
    }

    private void GoBack()
    {
        // No change when GetPreviousIndex returns -1.
        var prev = GetPreviousIndex(CurrentStepIndex);
        if (prev >= 0)
        {
            CurrentStepIndex = prev;
            CurrentStep = _steps[CurrentStepIndex];
        }
    }

    private void GoForward()
    {
        var next = GetNextIndex(CurrentStepIndex);
        // When no later step is reachable, next equals the step count and the index stays put.
        if (next < _steps.Count)
        {
            CurrentStepIndex = next;
            CurrentStep = _steps[CurrentStepIndex];
        }
    }

    /// <summary>
    /// Out-of-range indexes count as not skipped.
    /// </summary>
    private bool IsSkipped(int index)
    {
        if (index < 0 || index >= _steps.Count)
        {
            return false;
        }
        return _steps[index].DataContext is ISkippableStep skippable && skippable.ShouldSkip;
    }

    private bool CanVisit(int index)
    {
        // Once installation has completed, only allow navigation to Step 5 and later
        if (!_installCompleted)
        {
            return true;
        }
        return index >= 4; // Step 5 (index 4) and beyond only
    }

    /// <summary>
    /// Walks forward past unvisitable and skipped steps. It returns the step count when none is
    /// left, which callers treat as no next step. Example: from 1 with step 2 skippable, the result
    /// is 3.
    /// </summary>
    private int GetNextIndex(int index)
    {
        var next = index + 1;
        while (next < _steps.Count)
        {
            if (!CanVisit(next))
            {
                next++;
                continue;
            }

            if (IsSkipped(next))
            {
                next++;
                continue;
            }
            return next;
        }
        return next;
    }

    /// <summary>
    /// Unlike the forward walk, an unvisitable index ends the search with -1 instead of being
    /// passed over, since every lower index is unvisitable too. Example: after install, from 4,
    /// index 3 fails CanVisit and the result is -1.
    /// </summary>
    private int GetPreviousIndex(int index)
    {
        var prev = index - 1;
        while (prev >= 0)
        {
            // Once install completed, never allow going back to Step 4 or earlier
            if (!CanVisit(prev))
            {
                return -1;
            }

            if (IsSkipped(prev))
            {
                prev--;
                continue;
            }
            return prev;
        }
        return -1;
    }

    private void Exit()
    {
        IsExiting = true;
        WizardLifetime.Quit();
    }

    /// <summary>
    /// Detaches from the current step view model and disposes the shared overlay; the step view
    /// models themselves are not disposed here.
    /// </summary>
    public void Dispose()
    {
        _currentStepSubscription?.Dispose();
        MessageBoxOverlay.Dispose();
    }
}
