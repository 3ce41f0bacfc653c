/*
 * Remembers where a window sits and how big it is, and puts it back there later. Update records
 * the window's position, size and full-screen state in fields that Restore reads. Only
 * MainWindow's values are also written to the config and saved. For MainWindow, Restore loads the
 * saved values first; if none are saved yet, it stores a centred layout and returns. Restore falls
 * back to a centred layout at minimum size on the primary screen when the stored top-left corner
 * lies outside every screen's working area, or when the stored size is larger than that screen's
 * working area.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Ui.Views;

namespace Quamerio.Miretro.Ui.Services;

public class WindowLocationService : IWindowLocationService
{
    private readonly IMiretroConfig _miretroConfig;

    /// <summary>
    /// These fields stay null until Update runs or a MainWindow restore fills them. That is why
    /// Restore does nothing for other window types until Update has run on this instance.
    /// </summary>
    private int? _left;
    private int? _top;

    private double? _width;
    private double? _height;

    private bool _fullScreen;

    public WindowLocationService(IMiretroConfig miretroConfig)
    {
        _miretroConfig = miretroConfig;
    }

    /// <summary>
    ///     Restore the window location
    /// </summary>
    /// <param name="window"></param>
    public void Restore(Window? window)
    {
        if (window == null)
            return;

        if (window.GetType() == typeof(MainWindow))
        {
            if (_miretroConfig.MainWindowPosition == null)
            {
                var screen = window.Screens.Primary;
                if (screen == null)
                    return;
                var workingArea = screen.WorkingArea;

                // Centres using the window's current size, e.g. working area X=0, Width=1920 and
                // window width 800 give x = (1920-800)/2 = 560.
                var x = (int)(workingArea.X + (workingArea.Width - window.Width) / 2);
                var y = (int)(workingArea.Y + (workingArea.Height - window.Height) / 2);

                // The size is capped at 80% of the working area, e.g. 1920*0.8 = 1536, so min(800,
                // 1536) keeps 800.
                var width = Math.Min(window.Width, workingArea.Width * 0.8);
                var height = Math.Min(window.Height, workingArea.Height * 0.8);

                _left = x;
                _top = y;
                _width = width;
                _height = height;

                _miretroConfig.MainWindowPosition = new WindowPosition(x, y, width, height, false);
                _miretroConfig.SaveConfig();
                // On this first run the layout is only stored and saved; the window is not moved
                // or resized here.
                return;
            }
            else
            {
                _left = _miretroConfig.MainWindowPosition.X;
                _top = _miretroConfig.MainWindowPosition.Y;
                _fullScreen = _miretroConfig.MainWindowPosition.FullScreen;

                // A full-screen entry keeps a size of 0. Zero passes the null check below and
                // never exceeds the working area.
                _width = 0;
                _height = 0;

                if (!_fullScreen)
                {
                    _width = _miretroConfig.MainWindowPosition.Width;
                    _height = _miretroConfig.MainWindowPosition.Height;
                }
            }
        }

        if (_left == null || _top == null || _width == null || _height == null)
            return;

        var position = new PixelPoint(_left.Value, _top.Value);
        // Only the top-left corner is checked, so a window may still extend past the edge of the
        // screen that contains it.
        var screenContainingPosition = FindScreenContainingPositionInWorkingArea(window, position);

        // Check if position is valid or requires adjustment
        if (screenContainingPosition == null || _width > screenContainingPosition.WorkingArea.Width ||
            _height > screenContainingPosition.WorkingArea.Height)
        {
            var screen = window.Screens.Primary;
            if (screen == null)
                return;
            var workingArea = screen.WorkingArea;

            var x = (int)(workingArea.X + (workingArea.Width - window.Width) / 2);
            var y = (int)(workingArea.Y + (workingArea.Height - window.Height) / 2);
            // The fallback centres using the current size but then shrinks the window to its
            // minimum size, so it is not exactly centred.
            var width = window.MinWidth;
            var height = window.MinHeight;

            window.Position = new PixelPoint(x, y);
            window.Width = width;
            window.Height = height;
            window.WindowState = WindowState.Normal;
            if (window.GetType() == typeof(MainWindow))
            {
                _miretroConfig.MainWindowPosition = new WindowPosition(x, y, width, height, false);
                _miretroConfig.SaveConfig();
            }
            return;
        }

        // In full-screen mode the stored size of 0 is not applied, and the window keeps its
        // current size.
        if (!_fullScreen)
        {
            window.Width = _width.Value;
            window.Height = _height.Value;
        }

        window.WindowState = _fullScreen ? WindowState.FullScreen : WindowState.Normal;
        window.Position = position;
    }

    /// <summary>
    ///     Update the data stored about the window
    /// </summary>
    /// <param name="window"></param>
    public void Update(Window? window)
    {
        if (window == null)
            return;

        // These values are taken as they are at the time of the call, whatever the state of the
        // window.
        _left = window.Position.X;
        _top = window.Position.Y;
        _width = window.Width;
        _height = window.Height;
        _fullScreen = window.WindowState == WindowState.FullScreen;

        if (window.GetType() == typeof(MainWindow))
        {
            // In full-screen mode the size is saved as 0,0, so Restore keeps the window's own
            // size.
            _miretroConfig.MainWindowPosition =
                _fullScreen
                    ? new WindowPosition(_left.Value, _top.Value, 0, 0, _fullScreen)
                    : new WindowPosition(_left.Value, _top.Value, _width.Value, _height.Value, _fullScreen);
            _miretroConfig.SaveConfig();
        }
    }

    private static Screen? FindScreenContainingPositionInWorkingArea(Window? window, PixelPoint position)
    {
        if (window == null)
            return null;

        var screens = window.Screens.All;
        // Returns the first screen whose working area contains the point, or null if no screen
        // does.
        return screens.FirstOrDefault(screen => screen.WorkingArea.Contains(position));
    }
}
