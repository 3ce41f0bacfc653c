/*
 * Hosts the settings view over its view model, blurring, tinting and disabling the content
 * whenever the view model reports OverlayVisible, and on close unsubscribing from and disposing
 * the view model if it is disposable.
 */
using System;
using System.ComponentModel;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using Quamerio.Miretro.Ui.ViewModels;

namespace Quamerio.Miretro.Ui.Views;

public partial class SettingsWindow : Window, ICloseable
{
    public SettingsWindow(SettingsWindowViewModel viewModel)
    {
        // Must run before the subscription, since the handler touches ContentGrid and TintLayer.
        InitializeComponent();
        DataContext = viewModel;
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
    }

    private SettingsWindowViewModel? ViewModel => DataContext as SettingsWindowViewModel;

    /// <summary>
    /// Unsubscribes before disposing so the handler cannot fire on a disposed view model.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        if (ViewModel is not null)
        {
            ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        }

        if (ViewModel is IDisposable disposable)
        {
            disposable.Dispose();
        }

        base.OnClosed(e);
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Every other property change is ignored.
        if (e.PropertyName != nameof(SettingsWindowViewModel.OverlayVisible))
        {
            return;
        }

        if (sender is SettingsWindowViewModel viewModel)
        {
            if (viewModel.OverlayVisible)
            {
                ContentGrid.Classes.Add("blurred");
                // Blocks pointer input to the settings while the overlay shows.
                ContentGrid.IsHitTestVisible = false;
                TintLayer.Classes.Add("tint");
            }
            else
            {
                ContentGrid.Classes.Remove("blurred");
                ContentGrid.IsHitTestVisible = true;
                TintLayer.Classes.Remove("tint");
            }
        }
    }

    /// <summary>
    /// Explicit implementation, so callers reach it only through ICloseable.
    /// </summary>
    void ICloseable.Close()
    {
        base.Close();
    }
}
