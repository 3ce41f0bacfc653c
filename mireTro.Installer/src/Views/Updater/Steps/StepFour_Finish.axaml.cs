/*
 * Final updater step with two button handlers: one starts the installed client and then ends the
 * installer process, the other opens the documentation page through the window's platform
 * launcher.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using System;
using Avalonia.Platform.Storage;
using mireTro.Installer.Io;

namespace mireTro.Installer.Views.Updater.Steps
{
    public partial class StepFour_Finish : UserControl
    {
        public StepFour_Finish()
        {
            this.InitializeComponent();
        }

        private void OnLaunchMiretro(object? sender, RoutedEventArgs e)
        {
            var miretroPath = PathProvider.InstalledClientPath;
            // With no recorded install path, the default location under the app-data folder is
            // tried instead.
            if (string.IsNullOrEmpty(miretroPath))
            {
                miretroPath = System.IO.Path.Combine(PathProvider.AppDataPath, "Application", "mireTro.exe");
            }

            if (System.IO.File.Exists(miretroPath) && OperatingSystem.IsLinux())
            {
                // The Linux client is one executable file: it is run, not handed to a file opener.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(miretroPath) { UseShellExecute = false });
            }
            else if (System.IO.File.Exists(miretroPath))
            {
                // On non-Linux systems the file goes to the platform launcher, and the returned
                // task is discarded rather than awaited.
                var launcher = TopLevel.GetTopLevel(this)?.Launcher;
                _ = launcher?.LaunchFileInfoAsync(new System.IO.FileInfo(miretroPath));
            }
            // Runs whether or not the executable was found.
            Environment.Exit(0);
        }

        private void OnOpenDocumentation(object? sender, RoutedEventArgs e)
        {
            // When this control has no top-level window, the launcher is null and nothing opens.
            var launcher = TopLevel.GetTopLevel(this)?.Launcher;
            _ = launcher?.LaunchUriAsync(new Uri("https://flightclient.example/docs"));
        }
    }
}
