/*
 * A borderless Avalonia main window that hosts the injected child views, blurs its content while
 * the view model shows an overlay, and has the view model restore and record its position. It
 * implements resizing, moving and cursor changes from raw pointer input, since there is no system
 * chrome. Both the window's Closing event and the close button go through RequestShutdownAsync,
 * which may ask for confirmation. The two flags make sure only one shutdown request runs at a
 * time, and that only the close started by that request is let through.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Quamerio.Miretro.Shared.MessageBox;
using Quamerio.Miretro.Ui.ControllerList;
using Quamerio.Miretro.Ui.ViewModels;

namespace Quamerio.Miretro.Ui.Views;

public partial class MainWindow : Window
{
    /// <summary>
    /// Set only just before desktop.Shutdown, so the Closing event raised by the shutdown is not
    /// cancelled again by OnClosing.
    /// </summary>
    private bool _allowClose;
    /// <summary>
    /// True while a shutdown request is pending. It is reset to false when the user declines or
    /// there is no desktop lifetime, so later close attempts still work.
    /// </summary>
    private bool _shutdownRequested;

    // The XAML compiler needs a public parameterless constructor where the root sets x:CompileBindings.
    public MainWindow() => InitializeComponent();

    public MainWindow(
        MainWindowViewModel viewModel,
        ControllerListView controllerListView,
        MessagesArea.MessagesAreaContent messagesAreaControl,
        RadioPanel.RadioPanel radioPanelControl)
    {
        InitializeComponent();
        // Without system decorations, resizing and moving rely entirely on the pointer handlers
        // below.
        SystemDecorations = SystemDecorations.None;
        DataContext = viewModel;
        // Taken from the window's top level, and left null if none is found.
        viewModel.Launcher = TopLevel.GetTopLevel(this)?.Launcher;
        MessagesAreaHost.Content = messagesAreaControl;
        ControllerListView.Content = controllerListView;
        RadioPanelHost.Content = radioPanelControl;

        if (DataContext is MainWindowViewModel mainWindowViewModel)
        {
            // Lets changes to ShowOverlay toggle the blur class on the content grid.
            mainWindowViewModel.PropertyChanged += OnViewModelPropertyChanged;
        }

        Closing += OnClosing;
    }

    private MainWindowViewModel ViewModel => DataContext as MainWindowViewModel;

    protected override void OnLoaded(RoutedEventArgs e)
    {
        base.OnLoaded(e);
        // These are attached before RestorePosition, so any move or resize caused by restoring
        // also reaches UpdatePosition.
        PositionChanged += OnPositionChanged;
        SizeChanged += OnSizeChanged;

        ViewModel?.RestorePosition(this);
    }

    private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // Only ShowOverlay affects this view, so other property changes are ignored.
        if (e.PropertyName != nameof(MainWindowViewModel.ShowOverlay)) return;

        if (sender is MainWindowViewModel vm)
        {
            if (vm.ShowOverlay)
            {
                ContentGrid.Classes.Add("blurred");
            }
            else
            {
                ContentGrid.Classes.Remove("blurred");
            }
        }
    }

    void OnSizeChanged(object? sender, SizeChangedEventArgs e)
    {
        // A minimized window's size is not passed on, so the stored position keeps the last
        // visible geometry.
        if (WindowState == WindowState.Minimized) return;
        ViewModel?.UpdatePosition(this);
    }

    void OnPositionChanged(object? sender, PixelPointEventArgs e)
    {
        if (WindowState == WindowState.Minimized) return;
        ViewModel?.UpdatePosition(this);
    }

    void OnPointerPressed(object sender, PointerPressedEventArgs e)
    {
        // Full-screen windows and buttons other than the left one neither resize nor move.
        if (WindowState == WindowState.FullScreen) return;
        if (!e.GetCurrentPoint(null).Properties.IsLeftButtonPressed) return;

        var position = e.GetPosition(null);
        // A 16-pixel band along each edge counts as a resize handle. For example, with Width 800,
        // X = 790 is greater than 784, so the pointer is on the right edge.
        var onLeftEdge = position.X < 16;
        var onRightEdge = position.X > Width - 16;
        var onTopEdge = position.Y < 16;
        var onBottomEdge = position.Y > Height - 16;

        // Corners are tested before single edges, so a press at (5, 5) resizes NorthWest rather
        // than West. A press outside every band moves the window.
        if (onLeftEdge)
        {
            if (onTopEdge)
            {
                BeginResizeDrag(WindowEdge.NorthWest, e);
                return;
            }

            if (onBottomEdge)
            {
                BeginResizeDrag(WindowEdge.SouthWest, e);
                return;
            }
        }

        if (onRightEdge)
        {
            if (onTopEdge)
            {
                BeginResizeDrag(WindowEdge.NorthEast, e);
                return;
            }

            if (onBottomEdge)
            {
                BeginResizeDrag(WindowEdge.SouthEast, e);
                return;
            }
        }

        if (onLeftEdge)
        {
            BeginResizeDrag(WindowEdge.West, e);
            return;
        }

        if (onTopEdge)
        {
            BeginResizeDrag(WindowEdge.North, e);
            return;
        }

        if (onBottomEdge)
        {
            BeginResizeDrag(WindowEdge.South, e);
            return;
        }

        if (onRightEdge)
        {
            BeginResizeDrag(WindowEdge.East, e);
            return;
        }

        BeginMoveDrag(e);
    }

    void OnPointerMoved(object? sender, PointerEventArgs e)
    {
        // Uses the same 16-pixel hit-testing as OnPointerPressed, so the cursor matches the drag
        // that a press would start. The two thresholds must be changed together.
        if (WindowState == WindowState.FullScreen) return;
        var position = e.GetPosition(null);
        var onLeftEdge = position.X < 16;
        var onRightEdge = position.X > Width - 16;
        var onTopEdge = position.Y < 16;
        var onBottomEdge = position.Y > Height - 16;

        if (onLeftEdge)
        {
            if (onTopEdge)
            {
                Cursor = new Cursor(StandardCursorType.TopLeftCorner);
                return;
            }

            if (onBottomEdge)
            {
                Cursor = new Cursor(StandardCursorType.BottomLeftCorner);
                return;
            }
        }

        if (onRightEdge)
        {
            if (onTopEdge)
            {
                Cursor = new Cursor(StandardCursorType.TopRightCorner);
                return;
            }

            if (onBottomEdge)
            {
                Cursor = new Cursor(StandardCursorType.BottomRightCorner);
                return;
            }
        }

        if (onLeftEdge)
        {
            Cursor = new Cursor(StandardCursorType.LeftSide);
            return;
        }

        if (onTopEdge)
        {
            Cursor = new Cursor(StandardCursorType.TopSide);
            return;
        }

        if (onBottomEdge)
        {
            Cursor = new Cursor(StandardCursorType.BottomSide);
            return;
        }

        if (onRightEdge)
        {
            Cursor = new Cursor(StandardCursorType.RightSide);
            return;
        }

        Cursor = new Cursor(StandardCursorType.Arrow);
    }

    void OnDoubleTapped(object? sender, TappedEventArgs e)
    {
        // Only taps whose source is the Border itself toggle full screen. Taps on controls inside
        // that Border have a different Source and are ignored.
        if (e.Source is Border { Name: "Toolbar" or "RadioPanel" })
        {
            WindowState = WindowState == WindowState.FullScreen ? WindowState.Normal : WindowState.FullScreen;
        }
    }

    void OnClosing(object sender, WindowClosingEventArgs e)
    {
        // Every close is cancelled until RequestShutdownAsync sets _allowClose. Further close
        // attempts while a request is pending are only cancelled, and the task is deliberately not
        // awaited.
        if (_allowClose) return;

        e.Cancel = true;
        if (_shutdownRequested) return;

        _shutdownRequested = true;
        _ = RequestShutdownAsync();
    }

    async void OnCloseClicked(object? sender, RoutedEventArgs e)
    {
        // The same guard as OnClosing prevents a second confirmation while one is open.
        if (_shutdownRequested) return;

        _shutdownRequested = true;
        await RequestShutdownAsync();
    }

    private async Task RequestShutdownAsync()
    {
        if (Application.Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
        {
            // Confirmation is asked only when connected and an overlay exists; otherwise the app
            // shuts down at once.
            if (ViewModel?.IsNetworkConnected == true && ViewModel?.MessageBoxOverlay is not null)
            {
                ViewModel.MessageBoxOverlay.Button = MessageBoxButton.YesNo;
                var result = await ViewModel.MessageBoxOverlay.ShowAsync(
                    "You are currently connected to the network. Are you sure you want to disconnect and close mireTro?",
                    "CONFIRM CLOSE");
                // Any answer other than Yes aborts and clears the flag, so the user can try
                // closing again.
                if (result != MessageBoxResult.Yes)
                {
                    _shutdownRequested = false;
                    return;
                }
            }

            // Must be set before Shutdown, because shutdown raises Closing on this window.
            _allowClose = true;
            desktop.Shutdown();
        }
        else
        {
            // Without a classic desktop lifetime nothing closes; clearing the flag allows another
            // attempt.
            _shutdownRequested = false;
        }
    }

    void OnMinimizeClicked(object? sender, RoutedEventArgs e)
    {
        // The window has no system title bar, so this handler is what minimizes it.
        WindowState = WindowState.Minimized;
    }
}
