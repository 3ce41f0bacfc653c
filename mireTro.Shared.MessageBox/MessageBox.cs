using Avalonia.Controls;
using Avalonia.Media;

namespace Quamerio.Miretro.Shared.MessageBox;

/// <summary>
/// A message box in a window of its own: ShowDialog is modal over an owner, Show stands alone
/// (for errors raised while no window is up). Both complete when the user answers or closes it.
/// </summary>
public static class MessageBox
{
    public static async Task<MessageBoxResult> ShowDialog(Window owner, string message, MessageBoxButton button, string title)
    {
        var (window, result) = Create(message, button, title);
        window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        await window.ShowDialog(owner);
        return await result;
    }

    public static async Task<MessageBoxResult> Show(string message, MessageBoxButton button, string title)
    {
        var (window, result) = Create(message, button, title);
        var closed = new TaskCompletionSource();
        window.Closed += (_, _) => closed.TrySetResult();
        window.Show();
        await closed.Task;
        return await result;
    }

    private static (Window Window, Task<MessageBoxResult> Result) Create(string message, MessageBoxButton button, string title)
    {
        var viewModel = new MessageBoxOverlayViewModel { Button = button };
        var result = viewModel.ShowAsync(message, title);
        var window = new Window
        {
            Title = title,
            SizeToContent = SizeToContent.WidthAndHeight,
            CanResize = false,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Background = new SolidColorBrush(Color.FromRgb(0x21, 0x25, 0x29)),
            Content = new MessageBoxOverlayView { DataContext = viewModel, Margin = new Avalonia.Thickness(12) },
        };
        // An answer closes the window; closing the window without one answers None.
        viewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MessageBoxOverlayViewModel.IsVisible) && !viewModel.IsVisible)
                window.Close();
        };
        window.Closed += (_, _) => viewModel.Dispose();
        return (window, result);
    }
}
