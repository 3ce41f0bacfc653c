using System;
using System.ComponentModel;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using mireTro.Installer.ViewModels.Installer;

namespace mireTro.Installer.Views.Installer;

public partial class InstallerWindow : Window
{
    public InstallerWindow() : this(null)
    {
    }

    public InstallerWindow(bool? initialRemoveLegacyDesktopClient)
    {
        InitializeComponent();
        // Setting DataContext here triggers OnDataContextChanged, which subscribes to ShowOverlay
        // changes.
        DataContext = new InstallerViewModel(initialRemoveLegacyDesktopClient);
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        if (DataContext is InstallerViewModel vm)
        {
            vm.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only ShowOverlay drives the blur and tint classes; other property changes are ignored.
        if (e.PropertyName != nameof(InstallerViewModel.ShowOverlay)) return;
        if (sender is not InstallerViewModel vm) return;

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
        if (DataContext is not InstallerViewModel vm) return;
        if (vm.IsExiting) return;

        // Cancel this close and let ConfirmCancel decide; the window only closes once the view
        // model reports IsExiting.
        e.Cancel = true;
        await vm.ConfirmCancel();
    }

    protected override void OnClosed(EventArgs e)
    {
        base.OnClosed(e);
        if (DataContext is InstallerViewModel vm)
        {
            vm.PropertyChanged -= OnViewModelPropertyChanged;
            vm.Dispose();
        }

        (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
    }
}
