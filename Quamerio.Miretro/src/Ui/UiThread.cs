using Avalonia.Threading;

namespace Quamerio.Miretro.Ui;

/// <summary>
/// Runs work that touches bound state on the UI thread: at once when already there, otherwise
/// posted to it.
/// </summary>
public static class UiThread
{
    public static void Run(Action action)
    {
        if (Dispatcher.UIThread.CheckAccess())
            action();
        else
            Dispatcher.UIThread.Post(action);
    }
}
