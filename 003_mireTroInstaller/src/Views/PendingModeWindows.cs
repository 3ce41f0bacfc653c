// Stands in for the update, CSL and uninstall windows while their files stay out of the build
// (README, "First-commit files left out"); the issue that brings them in deletes this file.
using Avalonia.Controls;
using Avalonia.Layout;

namespace mireTro.Installer.Views
{
    public abstract class PendingModeWindow : Window
    {
        protected PendingModeWindow(string mode)
        {
            Title = "mireTro Installer";
            Width = 480;
            Height = 160;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            Content = new TextBlock
            {
                Text = $"The {mode} mode is not part of this build of the installer yet.",
                TextWrapping = Avalonia.Media.TextWrapping.Wrap,
                Margin = new Avalonia.Thickness(20),
                VerticalAlignment = VerticalAlignment.Center,
            };
            Closed += (_, _) => Io.WizardLifetime.Quit();
        }
    }
}

namespace mireTro.Installer.Views.Updater
{
    public class UpdateWindow(string? appPath = null, bool? initialRemoveLegacyDesktopClient = null, string? pluginEndpoint = null)
        : PendingModeWindow("update");
}

namespace mireTro.Installer.Views.CslInstaller
{
    public class CslInstallerWindow() : PendingModeWindow("CSL");
}

namespace mireTro.Installer.Views.Uninstaller
{
    public class UninstallerWindow() : PendingModeWindow("uninstall");
}
