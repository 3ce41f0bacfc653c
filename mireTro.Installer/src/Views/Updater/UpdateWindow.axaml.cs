/*
 * Hosts the updater view model, mirrors its ShowOverlay flag into style classes on the content
 * grid and tint layer, and routes window closing through the view model. Assigning the data
 * context subscribes to property changes, and OnClosed unsubscribes and shuts down the desktop
 * application. A close request is cancelled and handed to ConfirmCancel unless the view model
 * reports IsExiting.
 */
using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using mireTro.Installer.ViewModels.Updater;

namespace mireTro.Installer.Views.Updater;

public partial class UpdateWindow : Window
{
    public UpdateWindow(
        string? appPath = null,
        bool? initialRemoveLegacyDesktopClient = null,
        string? pluginEndpoint = null)
    {
        InitializeComponent();
        // Assigning DataContext raises OnDataContextChanged, which attaches the ShowOverlay
        // handler.
        DataContext = new UpdaterViewModel(appPath, initialRemoveLegacyDesktopClient, pluginEndpoint);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is UpdaterViewModel vm)
        {
            vm.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only ShowOverlay changes affect the view; all other property notifications are ignored.
        if (e.PropertyName != nameof(UpdaterViewModel.ShowOverlay)) return;
        if (sender is not UpdaterViewModel vm) return;

        if (vm.ShowOverlay)
        {
            ContentGrid.Classes.Add("blurred");
            TintLayer.Classes.Add("tint");
        }
        else
        {
            ContentGrid.Classes.Remove("blurred");
            TintLayer.Classes.Remove("tint");
        }
    }

    protected override async void OnClosing(WindowClosingEventArgs e)
    {
        base.OnClosing(e);
        
        // Prevent default close behavior so we can handle it
        if (DataContext is not UpdaterViewModel vm) return;
        if (vm.IsExiting) return;
        
        // Cancel must be set before the await, because the caller only sees what was set before
        // this method returns at its first await.
        e.Cancel = true;
        await vm.ConfirmCancel();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        if (DataContext is UpdaterViewModel vm)
        {
            // Detaching the handler means the view model no longer raises events into this closed
            // window.
            vm.PropertyChanged -= OnViewModelPropertyChanged;
        }
        
        // Exit the entire application when window closes
        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
    }
}
