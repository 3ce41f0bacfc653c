using System;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using mireTro.Installer.Io;

namespace mireTro.Installer.Views.Installer.Steps;

public partial class StepSeven_Finish : UserControl
{
    // Constructor
    public StepSeven_Finish()
    {
        InitializeComponent();
    }

    // When the launch button is clicked
    private void OnLaunchMiretro(object sender, RoutedEventArgs e)
    {
        string path = PathProvider.InstalledClientPath;
        if (string.IsNullOrEmpty(path))
        {
            // Fallback when no install path was recorded: the default location under the app data
            // folder.
            path = Path.Combine(PathProvider.AppDataPath, "Application", "mireTro.exe");
        }

        if (File.Exists(path) && OperatingSystem.IsLinux())
        {
            // The Linux client is one executable file: it is run, not handed to a file opener.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path) { UseShellExecute = false });
        }
        else if (File.Exists(path))
        {
            // Without a top-level window there is no launcher, so nothing starts.
            var launcher = TopLevel.GetTopLevel(this)?.Launcher;
            launcher?.LaunchFileInfoAsync(new FileInfo(path));
        }

        // Setup closes even when the client file is missing or no launcher is available, and the
        // launch call above is not awaited.
        System.Environment.Exit(0);
    }

    // When the documentation button is clicked
    private void OnOpenDocumentation(object sender, RoutedEventArgs e)
    {
        var launcher = TopLevel.GetTopLevel(this)?.Launcher;
        launcher?.LaunchUriAsync(new Uri("https://flightclient.example/docs"));
    }
}
