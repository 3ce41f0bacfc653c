using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;

namespace mireTro.Installer.Io;

/// <summary>
/// Exposes the wizard app lifetime so page view models that drive install/uninstall
/// completion can close the application without referencing the page code-behind.
/// </summary>
public static class WizardLifetime
{
    /// <summary>
    /// Requests a clean shutdown of the classic desktop application.
    /// </summary>
    public static void Quit()
        => (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Shutdown();
}
