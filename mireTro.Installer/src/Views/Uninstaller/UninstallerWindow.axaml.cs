/*
 * Mirrors the view model's ShowOverlay flag onto style classes that blur the content grid and tint
 * a layer, and turns each close request into a confirmation prompt unless the view model reports
 * IsExiting. After the window closes it detaches its handler and shuts the desktop application
 * down.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System.ComponentModel;
using System.Runtime.Versioning;
using mireTro.Installer.ViewModels.Uninstaller;

namespace mireTro.Installer.Views.Uninstaller;

[SupportedOSPlatform("windows")]
public partial class UninstallerWindow : Window
{
    public UninstallerWindow()
    {
        InitializeComponent();
        // Assigning DataContext raises OnDataContextChanged, which subscribes the overlay handler.
        DataContext = new UninstallerViewModel();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is UninstallerViewModel vm)
        {
            vm.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(UninstallerViewModel.ShowOverlay))
        {
            return;
        }

        if (sender is not UninstallerViewModel vm)
        {
            return;
        }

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
        if (DataContext is not UninstallerViewModel vm)
        {
            return;
        }

        if (vm.IsExiting)
        {
            return;
        }

        // Cancel has to be set before the await, because the closing event reads it as soon as the
        // handler yields; a later close gets through only once IsExiting is true.
        e.Cancel = true; // keep window open while we prompt
        await vm.ConfirmCancel();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        if (DataContext is UninstallerViewModel vm)
        {
            vm.PropertyChanged -= OnViewModelPropertyChanged;
        }

        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime lifetime)
        {
            // Exit code 0 ends the whole application, not just this window.
            lifetime.Shutdown(0);
        }
    }
}
