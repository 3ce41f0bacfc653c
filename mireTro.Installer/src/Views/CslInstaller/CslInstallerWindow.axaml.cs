/*
 * Hosts the CSL installer view model: toggles blur and tint style classes when its overlay
 * visibility changes, sends close requests through the view model's confirmation unless it is
 * already exiting, and shuts down the desktop application once the window closes.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using mireTro.Installer.ViewModels.CslInstaller;
using System.ComponentModel;

namespace mireTro.Installer.Views.CslInstaller;

public partial class CslInstallerWindow : Window
{
    public CslInstallerWindow()
    {
        InitializeComponent();
        // Assigning the DataContext runs OnDataContextChanged, which subscribes the overlay
        // handler to this view model.
        DataContext = new CslInstallerViewModel();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is CslInstallerViewModel vm)
            vm.PropertyChanged += OnViewModelPropertyChanged;
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only ShowOverlay changes affect the window's styling.
        if (e.PropertyName != nameof(CslInstallerViewModel.ShowOverlay))
            return;

        if (sender is not CslInstallerViewModel vm)
            return;

        // Apply or remove a style class to blur the content and tint the overlay layer.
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

        if (DataContext is not CslInstallerViewModel vm)
        {
            return;
        }

        // When IsExiting is set, the close goes ahead. Otherwise Cancel must be set before the
        // await, because this async void handler returns at the await and a later change would
        // come too late.
        if (vm.IsExiting)
        {
            return;
        }

        // Otherwise, ask the ViewModel if we should close
        e.Cancel = true; // First cancel the close
        await vm.ConfirmCancel(); // This will show the MessageBox over the screen
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);

        if (DataContext is CslInstallerViewModel vm)
            vm.PropertyChanged -= OnViewModelPropertyChanged;

        // Closing this window ends the whole desktop application.
        if (Application.Current?.ApplicationLifetime is
            Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime lifetime)
        {
            lifetime.Shutdown();
        }
    }
}
