/*
 * Drives a four-step CSL package wizard in which each step is a view whose DataContext is its step
 * view model, and CurrentStepIndex selects the shown view. Changing the index updates the progress
 * states, re-evaluates all four commands and moves the PropertyChanged subscription to the new
 * step's view model. That step's IsValid and IsDownloading notifications then keep Back and
 * Continue current. Continue validates the step, awaits its CompleteCommand and only then
 * advances, with failures shown in the shared message box overlay. All step view models share one
 * WizardStateService and that overlay, whose visibility is mirrored in ShowOverlay.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Io;
using mireTro.Installer.ViewModels.Updater.Steps;
using mireTro.Installer.ViewModels.Installer.Steps;
using mireTro.Installer.Views.CslInstaller.Steps;
using mireTro.Installer.ViewModels.CslInstaller.Steps;

namespace mireTro.Installer.ViewModels.CslInstaller
{
    public partial class CslInstallerViewModel : ObservableObject, IDisposable
    {
        /// <summary>
        /// Set true by Exit just before WizardLifetime.Quit is called; nothing in this class resets
        /// it.
        /// </summary>
        public bool IsExiting { get; private set; }

        /// <summary>
        /// Kept in step with MessageBoxOverlay.IsVisible by the handler attached in the
        /// constructor.
        /// </summary>
        [ObservableProperty]
        private bool _showOverlay;

        public MessageBoxOverlayViewModel MessageBoxOverlay { get; }

        private readonly List<UserControl> _steps;
        private IDisposable? _currentStepSubscription;

        /// <summary>
        /// True only on the last step, Finish with the current four steps; it is re-raised whenever
        /// CurrentStep or CurrentStepIndex changes.
        /// </summary>
        public bool IsQuitButtonVisible => CurrentStepIndex == _steps.Count - 1;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsQuitButtonVisible))]
        private UserControl _currentStep;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsQuitButtonVisible))]
        private int _currentStepIndex;

        [ObservableProperty]
        private ObservableCollection<WizardStepViewModel> _stepStates;

        public RelayCommand BackCommand { get; }
        public AsyncRelayCommand ContinueCommand { get; }
        public AsyncRelayCommand CancelCommand { get; }
        public RelayCommand QuitCommand { get; }

        /// <summary>
        /// Any exception from the action becomes an OK-only message box showing the exception text
        /// under the given title. onError runs first, and Button is reset to Ok because the action
        /// may have left it at YesNo.
        /// </summary>
        private async Task TryExecuteAsync(Func<Task> action, string title = "ERROR", Action<Exception>? onError = null)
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

        internal async Task ConfirmCancel()
        {
            // Anything but Yes leaves the wizard where it is; a failure while showing the
            // confirmation is reported through the same overlay.
            await TryExecuteAsync(async () =>
            {
                MessageBoxOverlay.Button = MessageBoxButton.YesNo;
                var result = await MessageBoxOverlay.ShowAsync("Are you sure you want to cancel the CSL package installation?", "CANCEL CSL INSTALLATION");
                if (result == MessageBoxResult.Yes)
                    Exit();
            });
        }

        private async Task ExecuteContinue()
        {
            await TryExecuteAsync(async () =>
            {
                // A step whose DataContext isn't an IStepViewModel skips both validation and
                // completion and simply advances.
                var currentViewModel = _steps[CurrentStepIndex].DataContext as IStepViewModel;
                if (currentViewModel != null && !currentViewModel.IsValid)
                    return;

                // Async commands are awaited so the step's work finishes before GoForward. An
                // exception from either form reaches TryExecuteAsync and skips the advance. A
                // command that can't execute is skipped, and the step still advances.
                if (currentViewModel != null
                    && currentViewModel.CompleteCommand is { } command
                    && command.CanExecute(null))
                {
                    if (command is IAsyncRelayCommand asyncCommand)
                        await asyncCommand.ExecuteAsync(null);
                    else
                        command.Execute(null);
                }

                GoForward();
            });
        }

        private bool CanGoBack()
        {
            // Back is off on the first step, on the last step, and on the CSL install step once a
            // download is running or has completed.
            if (CurrentStepIndex <= 0) return false;
            if (CurrentStepIndex == _steps.Count - 1) return false;
            // Disable back during or after the download at the CSL install step
            if (_steps[CurrentStepIndex].DataContext is StepSix_CslViewModel csl)
            {
                if (csl.IsDownloading || csl.DownloadComplete) return false;
            }
            return true;
        }

        private bool CanContinue()
        {
            // Example with four steps: at index 2 Continue needs a valid CSL step with no download
            // running, and at index 1 the credentials must be valid. At index 3 every branch
            // returns false, so Continue is off on Finish.
            if (CurrentStepIndex >= _steps.Count) return false;

            // Step index 2: CSL install — only valid when not downloading
            if (CurrentStepIndex == 2
                && _steps[CurrentStepIndex].DataContext is StepSix_CslViewModel csl)
                return csl.IsValid && !csl.IsDownloading;

            if (_steps[CurrentStepIndex].DataContext is IStepViewModel dataContextViewModel)
                return dataContextViewModel.IsValid
                    && CurrentStepIndex < _steps.Count - 1;

            return CurrentStepIndex < _steps.Count - 1;
        }

        /// <summary>
        /// The CanExecute checks read CurrentStepIndex and step state, and the relay commands don't
        /// re-query on their own, so every index change must call this.
        /// </summary>
        private void RefreshCommandStates()
        {
            BackCommand.NotifyCanExecuteChanged();
            ContinueCommand.NotifyCanExecuteChanged();
            CancelCommand.NotifyCanExecuteChanged();
            QuitCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Example at index 2: steps 0 and 1 become Completed, step 2 Active and step 3 Inactive.
        /// StepStates must keep the same order and length as _steps for the labels to match the
        /// views.
        /// </summary>
        private void UpdateStepStates(int currentIndex)
        {
            for (int i = 0; i < StepStates.Count; i++)
            {
                if (i == currentIndex)
                    StepStates[i].State = Ui.Controls.WizardStepState.Active;
                else if (i < currentIndex)
                    StepStates[i].State = Ui.Controls.WizardStepState.Completed;
                else
                    StepStates[i].State = Ui.Controls.WizardStepState.Inactive;
            }
        }

        private void GoBack()
        {
            if (CurrentStepIndex > 0)
            {
                // The index changes first, which runs OnCurrentStepIndexChanged (states, commands,
                // subscription) before CurrentStep switches the shown view.
                CurrentStepIndex--;
                CurrentStep = _steps[CurrentStepIndex];
            }
        }

        private void GoForward()
        {
            // Stops at the last step, so extra calls on Finish do nothing.
            if (CurrentStepIndex < _steps.Count - 1)
            {
                CurrentStepIndex++;
                CurrentStep = _steps[CurrentStepIndex];
            }
        }
        private void Exit()
        {
            IsExiting = true;
            WizardLifetime.Quit();
        }

        /// <summary>
        /// This generated hook runs only when the CurrentStepIndex setter receives a different
        /// value.
        /// </summary>
        partial void OnCurrentStepIndexChanged(int value)
        {
            UpdateStepStates(value);
            RefreshCommandStates();
            SubscribeToCurrentStepViewModel();
        }

        public CslInstallerViewModel()
        {
            MessageBoxOverlay = new MessageBoxOverlayViewModel
            {
                Button = MessageBoxButton.Ok
            };

            // One state service is shared by every step view model, so values a step writes, such
            // as the credentials, reach the later steps.
            var stateService = new WizardStateService();

            // This order fixes the step indices used elsewhere, including the literal index 2 for
            // the CSL install step.
            _steps = [
                new StepOne_LocateXplane(new ViewModels.Updater.Steps.StepTwo_LocateXplaneViewModel(stateService, MessageBoxOverlay)),
                new StepTwo_Credentials(new CslCredentialsViewModel(stateService, MessageBoxOverlay)),
                new StepThree_CslInstall(new StepSix_CslViewModel(stateService, MessageBoxOverlay)),
                new StepFour_Finish()
            ];

            // Assigning 0 over the field's default of 0 raises no change, so
            // OnCurrentStepIndexChanged doesn't run here. The commands don't exist yet, and the
            // subscription is made explicitly at the end.
            CurrentStepIndex = 0;
            CurrentStep = _steps[CurrentStepIndex];

            // The first label starts Active to match index 0.
            StepStates = new ObservableCollection<WizardStepViewModel>
            {
                new WizardStepViewModel { StepText = "Locate X-Plane", State = Ui.Controls.WizardStepState.Active },
                new WizardStepViewModel { StepText = "QUAMERIO Credentials", State = Ui.Controls.WizardStepState.Inactive },
                new WizardStepViewModel { StepText = "Install CSL Package", State = Ui.Controls.WizardStepState.Inactive },
                new WizardStepViewModel { StepText = "Finish", State = Ui.Controls.WizardStepState.Inactive }
            };

            BackCommand = new RelayCommand(GoBack, CanGoBack);
            ContinueCommand = new AsyncRelayCommand(ExecuteContinue, CanContinue);
            // Cancel is enabled on every step but the last and Quit only on the last, so exactly
            // one of them is available.
            CancelCommand = new AsyncRelayCommand(ConfirmCancel, () => CurrentStepIndex < _steps.Count - 1);
            QuitCommand = new RelayCommand(Exit, () => CurrentStepIndex == _steps.Count - 1);

            MessageBoxOverlay.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(MessageBoxOverlayViewModel.IsVisible))
                    ShowOverlay = MessageBoxOverlay.IsVisible;
            };

            SubscribeToCurrentStepViewModel();
        }

        private void SubscribeToCurrentStepViewModel()
        {
            // The previous step's handler is removed first, so only the current step's
            // notifications refresh the commands.
            _currentStepSubscription?.Dispose();
            _currentStepSubscription = null;

            if (_steps[CurrentStepIndex].DataContext is IStepViewModel stepViewModel
                && stepViewModel is INotifyPropertyChanged observable)
            {
                observable.PropertyChanged += OnStepViewModelPropertyChanged;
                // The closure keeps the same observable instance, so the handler can later be
                // removed from exactly that object.
                _currentStepSubscription = new ActionDisposable(() =>
                    observable.PropertyChanged -= OnStepViewModelPropertyChanged);
            }
        }

        private void OnStepViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // The download flag affects both Back and Continue; otherwise Continue is refreshed
            // only on IsValid changes.
            if (e.PropertyName == nameof(StepSix_CslViewModel.IsDownloading))
            {
                BackCommand.NotifyCanExecuteChanged();
                ContinueCommand.NotifyCanExecuteChanged();
                return;
            }

            // Changes to any other property are ignored.
            if (e.PropertyName != nameof(IStepViewModel.IsValid))
                return;

            ContinueCommand.NotifyCanExecuteChanged();

            // Auto-advance at CSL install step when download completes
            if (CurrentStepIndex == 2 && sender is StepSix_CslViewModel csl && csl.DownloadComplete)
            {
                // The task is discarded so the property-change handler returns at once.
                _ = AutoAdvanceAsync();
            }
        }

        private async Task AutoAdvanceAsync()
        {
            // After an 800 ms pause, the advance is skipped if a Continue is already running,
            // because that Continue calls GoForward itself and the wizard would move two steps.
            await Task.Delay(800);
            if (!ContinueCommand.IsRunning)
                GoForward();
        }

        /// <summary>
        /// Runs the given action on the first Dispose only; later calls do nothing.
        /// </summary>
        private sealed class ActionDisposable(Action action) : IDisposable
        {
            private bool _disposed;

            public void Dispose()
            {
                if (_disposed) return;
                _disposed = true;
                action();
            }
        }

        public void Dispose()
        {
            // Removes the handler from the current step's view model and disposes the overlay,
            // which the step view models also hold.
            _currentStepSubscription?.Dispose();
            MessageBoxOverlay.Dispose();
        }
    }
}
