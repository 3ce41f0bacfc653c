/*
 * Copies the Status of each StartupStatusChanged event from the shared bus into a bindable Status
 * property, and keeps that bus subscription until Dispose releases it.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;

namespace Quamerio.Miretro.Ui.Startup
{
    public partial class StartupWindowViewModel : ObservableViewModelBase, IDisposable
    {
        private IDisposable? _subscription;

        [ObservableProperty]
        private string? _status;

        public StartupWindowViewModel()
        {
            // Each event overwrites Status, so only the latest message is shown.
            _subscription = EventBus.Instance.Subscribe<StartupStatusChanged>(evt => Status = evt.Status);
        }

        public void Dispose()
        {
            _subscription?.Dispose();
        }
    }
}
