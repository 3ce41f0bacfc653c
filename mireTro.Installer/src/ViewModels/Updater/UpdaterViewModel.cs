/*
 * Runs a four-step updater wizard. It builds each step's view and view model around one shared
 * wizard state and one message-box overlay, tracks the current step index, and exposes Back,
 * Continue, Cancel and Quit commands whose availability depends on that index and on the current
 * step's view model. Changing the index updates the step indicators, re-queries all four commands
 * and moves a property-change subscription to the new step's view model, whose IsValid and
 * IsInstalling changes then refresh the commands. Errors thrown while continuing or cancelling are
 * shown in the overlay and not rethrown.
 */
using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using mireTro.Installer.Io;
using mireTro.Installer.ViewModels.Updater.Steps;
using System.Collections.ObjectModel;
using Avalonia.Controls;
using System.Threading.Tasks;
using mireTro.Installer.Views.Updater.Steps;
using Quamerio.Miretro.Shared.MessageBox;
using System.ComponentModel;
using mireTro.Installer.Ui.Controls;

namespace mireTro.Installer.ViewModels.Updater
{
    public partial class UpdaterViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Order is fixed and shared with StepStates; index 2 is treated as the update step by
        /// CanContinue and the auto-advance check.
        /// </summary>
        private readonly List<UserControl> _steps;
        /// <summary>
        /// Kept in step with MessageBoxOverlay.IsVisible by the handler attached in the
        /// constructor.
        /// </summary>
        [ObservableProperty] private bool _showOverlay;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsQuitButtonVisible))]
        private UserControl _currentStep;
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsQuitButtonVisible))]
        private int _currentStepIndex;
        /// <summary>
        /// One entry per element of _steps, in the same order; UpdateStepStates matches entries to
        /// steps by position.
        /// </summary>
        [ObservableProperty] private ObservableCollection<WizardStepViewModel> _stepStates;
        /// <summary>
        /// Detaches the handler from the view model of the step that was current when it was
        /// created.
        /// </summary>
        private IDisposable? _currentStepSubscription;

        public bool IsExiting { get; private set; }
        public MessageBoxOverlayViewModel MessageBoxOverlay { get; }

        public UpdaterViewModel(string appPath = null, bool? initialRemoveLegacyDesktopClient = null, string? pluginEndpoint = null)
        {
            MessageBoxOverlay = new MessageBoxOverlayViewModel { Button = MessageBoxButton.Ok };
            var wizardState = new WizardStateService();

            _steps = new List<UserControl>
            {
                new StepOne_Welcome(new StepOne_WelcomeViewModel(wizardState, MessageBoxOverlay, initialRemoveLegacyDesktopClient)),
                new StepTwo_LocateXplane(new StepTwo_LocateXplaneViewModel(wizardState, MessageBoxOverlay)),
                new StepThree_Update(new StepThree_UpdateViewModel(wizardState, MessageBoxOverlay, appPath, pluginEndpoint)),
                new StepFour_Finish()
            };

            // Backing fields are set directly so the generated OnCurrentStepIndexChanged does not
            // run yet, since it would call NotifyCanExecuteChanged on commands that are still
            // null.
            _currentStepIndex = 0;
            _currentStep = _steps[_currentStepIndex];

            // Initialize StepStates
            _stepStates = new ObservableCollection<WizardStepViewModel>
            {
                new WizardStepViewModel() { StepText = "Welcome", State = WizardStepState.Active },
                new WizardStepViewModel() { StepText = "Locate X-Plane", State = WizardStepState.Inactive },
                new WizardStepViewModel() { StepText = "Update", State = WizardStepState.Inactive },
                new WizardStepViewModel() { StepText = "Finish", State = WizardStepState.Inactive }
            };

            // Initialize commands
            BackCommand = new RelayCommand(GoBack, CanGoBack);
            ContinueCommand = new AsyncRelayCommand(ExecuteContinue, CanContinue);
            // Cancel is offered on every step but the last, and Quit only on the last (index 3),
            // so exactly one of the two can run at a time.
            CancelCommand = new AsyncRelayCommand(ConfirmCancel, () => CurrentStepIndex < _steps.Count - 1);
            QuitCommand = new RelayCommand(Exit, () => CurrentStepIndex == _steps.Count - 1);

            MessageBoxOverlay.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(MessageBoxOverlayViewModel.IsVisible))
                {
                    ShowOverlay = MessageBoxOverlay.IsVisible;
                }
            };


            // Hooks the first step's view model; later steps are hooked from
            // OnCurrentStepIndexChanged.
            SubscribeToCurrentStepViewModel();
        }

        public bool IsQuitButtonVisible => CurrentStepIndex == _steps.Count - 1;

        public RelayCommand BackCommand { get; }
        public AsyncRelayCommand ContinueCommand { get; }
        public AsyncRelayCommand CancelCommand { get; }
        public RelayCommand QuitCommand { get; }

        /// <summary>
        /// Swallows any exception from action: onError runs first, then the button is reset to Ok,
        /// because ConfirmCancel may have left it at YesNo, and the message is shown under title.
        /// </summary>
        private async Task TryExecuteAsync(Func<Task> action, string title = "ERROR", Action<Exception>? onError = null)
        {
            try
            {
                await action();
            }
            catch (Exception e)
            {
                onError?.Invoke(e);
                MessageBoxOverlay.Button = MessageBoxButton.Ok;
                await MessageBoxOverlay.ShowAsync(e.Message, title);
            }
        }

        internal async Task ConfirmCancel()
        {
            // Exits only on a Yes answer; any other result leaves the wizard on its current step.
            await TryExecuteAsync(async () =>
            {
                MessageBoxOverlay.Button = MessageBoxButton.YesNo;
                var cancelUpdate = await MessageBoxOverlay.ShowAsync("Are you sure you want to cancel the update?", "CANCEL UPDATE");
                if (cancelUpdate == MessageBoxResult.Yes)
                {
                    Exit();
                }
            });
        }

        private async Task ExecuteContinue()
        {
            await TryExecuteAsync(async () =>
            {
                // Does nothing when the current step has no IStepViewModel or is not valid, so a
                // Continue raised after the step turned invalid is ignored.
                if (_steps[CurrentStepIndex].DataContext is not IStepViewModel currentStep || !currentStep.IsValid)
                {
                    return;
                }

                // A complete command that cannot execute is skipped, but the step may still
                // advance below.
                if (currentStep.CompleteCommand is { } completeCommand && completeCommand.CanExecute(null))
                {
                    if (completeCommand is IAsyncRelayCommand asyncCommand)
                    {
                        // Awaiting the async form means GoForward waits for completion and a
                        // thrown exception reaches TryExecuteAsync, which shows it as UPDATE
                        // FAILED and prevents the advance.
                        await asyncCommand.ExecuteAsync(null);
                    }
                    else
                    {
                        completeCommand.Execute(null);
                    }
                }

                if (currentStep.ShouldAdvanceAfterComplete)
                {
                    GoForward();
                }
            }, "UPDATE FAILED");
        }

        private void SubscribeToCurrentStepViewModel()
        {
            // Releases the previous step's handler first, so at most one step view model is
            // observed at a time.
            _currentStepSubscription?.Dispose();
            _currentStepSubscription = null;

            if (_steps[CurrentStepIndex].DataContext is not IStepViewModel { } currentStepViewModel)
            {
                return;
            }

            // A step view model without change notification is left unobserved, and its commands
            // refresh only when the index changes.
            if (currentStepViewModel is not INotifyPropertyChanged observableStepViewModel)
            {
                return;
            }

            observableStepViewModel.PropertyChanged += OnStepViewModelPropertyChanged;
            _currentStepSubscription = new ActionDisposable(() =>
            {
                observableStepViewModel.PropertyChanged -= OnStepViewModelPropertyChanged;
            });
        }

        private void OnStepViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // IsInstalling only matters to CanGoBack, so only Back is re-queried.
            if (e.PropertyName == nameof(StepThree_UpdateViewModel.IsInstalling))
            {
                BackCommand.NotifyCanExecuteChanged();
                return;
            }

            if (e.PropertyName != nameof(IStepViewModel.IsValid))
            {
                return;
            }

            ContinueCommand.NotifyCanExecuteChanged();

            // Auto-advance from Update step once installation validates (done). Fire-and-forget.
            if (CurrentStepIndex == 2 && sender is IStepViewModel update && update.IsValid)
            {
                // The returned task is discarded, so the property-change handler returns at once.
                _ = AutoAdvanceAsync();
            }
        }

        private async Task AutoAdvanceAsync()
        {
            // Example: IsValid turns true on the update step, and after 0.8 s the wizard moves to
            // the finish step.
            await Task.Delay(TimeSpan.FromMilliseconds(800));
            // Skipped while Continue is running, so that path is not followed by a second
            // GoForward from here.
            if (!ContinueCommand.IsRunning)
            {
                GoForward();
            }
        }


        /// <summary>
        /// Runs its action on the first Dispose only; later calls return without effect.
        /// </summary>
        private sealed class ActionDisposable : IDisposable
        {
            private readonly Action _action;
            private bool _disposed;

            public ActionDisposable(Action action)
            {
                _action = action;
            }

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
        /// Example: index 0 gives false. Index 2 gives false while IsInstalling or UpdateComplete
        /// is set, so the user cannot leave a running or finished update.
        /// </summary>
        private bool CanGoBack()
        {
            if (CurrentStepIndex <= 0 || CurrentStepIndex >= _steps.Count)
            {
                return false;
            }

            if (_steps[CurrentStepIndex].DataContext is StepThree_UpdateViewModel updateViewModel)
            {
                if (updateViewModel.IsInstalling || updateViewModel.UpdateComplete)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Example: index 1 with a valid step gives true. Index 3 gives false whether or not it has
        /// a view model, because it is the last step.
        /// </summary>
        private bool CanContinue()
        {
            if (CurrentStepIndex >= _steps.Count)
            {
                return false;
            }

            // Update step handles its own navigation on success — never show Continue on it.
            if (CurrentStepIndex == 2)
            {
                return false;
            }

            return _steps[CurrentStepIndex].DataContext is IStepViewModel currentStepViewModel
                ? currentStepViewModel.IsValid && CurrentStepIndex < _steps.Count - 1
                : CurrentStepIndex < _steps.Count - 1;
        }

        private void RefreshCommandStates()
        {
            BackCommand.NotifyCanExecuteChanged();
            ContinueCommand.NotifyCanExecuteChanged();
            CancelCommand.NotifyCanExecuteChanged();
            QuitCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Step states and command availability are updated before the subscription moves to the
        /// new step's view model.
        /// </summary>
        partial void OnCurrentStepIndexChanged(int value)
        {
            UpdateStepStates(value);
            RefreshCommandStates();
            SubscribeToCurrentStepViewModel();
        }

        /// <summary>
        /// Example: currentIndex 2 marks steps 0 and 1 Completed, step 2 Active and step 3
        /// Inactive.
        /// </summary>
        private void UpdateStepStates(int currentIndex)
        {
            for (int i = 0; i < StepStates.Count; i++)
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
            if (CurrentStepIndex > 0)
            {
                // The index changes before CurrentStep, so its handlers run while CurrentStep
                // still holds the previous view.
                CurrentStepIndex--;
                CurrentStep = _steps[CurrentStepIndex];
            }
        }

        private void GoForward()
        {
            // The bound check keeps auto-advance and Continue from moving past the finish step.
            if (CurrentStepIndex < _steps.Count - 1)
            {
                CurrentStepIndex++;
                CurrentStep = _steps[CurrentStepIndex];
            }
        }

        private void Exit()
        {
            // Set before Quit is called, so it already reads true while the wizard shuts down.
            IsExiting = true;
            WizardLifetime.Quit();
        }

        public void Dispose()
        {
            // Detaches the current step handler and disposes the overlay; the overlay's
            // PropertyChanged handler is not removed here.
            _currentStepSubscription?.Dispose();
            MessageBoxOverlay.Dispose();
        }
    }
}
