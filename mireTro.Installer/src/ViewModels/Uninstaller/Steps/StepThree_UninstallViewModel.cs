using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using mireTro.Installer.Io;

namespace mireTro.Installer.ViewModels.Uninstaller.Steps;

/// <summary>
/// Removes the selected plugin folders, the desktop entry or shortcuts and the app data folder.
/// The app data folder is the one the uninstaller was started from, so it is removed only when
/// it holds this client's files: run from anywhere else (Downloads, say), nothing is touched.
/// </summary>
public partial class StepThree_UninstallViewModel : ObservableObject
{
    private readonly StepFour_FinishViewModel _finish;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UninstallCommand))]
    private bool _isUninstalling;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(UninstallCommand))]
    private bool _isComplete;

    [ObservableProperty]
    private double _progress;

    [ObservableProperty]
    private string _errorMessage = "";

    public StepThree_UninstallViewModel(StepTwo_SelectPluginsViewModel selection, StepFour_FinishViewModel finish)
    {
        Selection = selection;
        _finish = finish;
        UninstallCommand = new AsyncRelayCommand(UninstallAsync, () => !IsUninstalling && !IsComplete);
    }

    public StepTwo_SelectPluginsViewModel Selection { get; }

    public IAsyncRelayCommand UninstallCommand { get; }

    /// <summary>
    /// True when the folder holds the installed client (Windows Application\mireTro.exe or the
    /// Linux AppImage).
    /// </summary>
    public static bool IsMiretroInstallFolder(string folder)
        => File.Exists(Path.Combine(folder, "Application", "mireTro.exe"))
           || File.Exists(Path.Combine(folder, AppImageLaunchConfigWriter.ClientFileName));

    private async Task UninstallAsync()
    {
        var appData = PathProvider.AppDataPath;
        if (!IsMiretroInstallFolder(appData))
        {
            ErrorMessage = $"'{appData}' is not a mireTro installation folder, so nothing was removed. Start the uninstaller from the mireTro folder.";
            return;
        }

        IsUninstalling = true;
        ErrorMessage = "";
        try
        {
            var plugins = Selection.PluginInstalls.Where(i => i.IsSelected).ToList();
            await RunningApplicationGuard.WaitForBlockingProcessesToExitAsync(
                message => ErrorMessage = message, ignoreXplane: plugins.Count == 0);
            ErrorMessage = "";

            foreach (var plugin in plugins)
            {
                Log.Information("Removing {Folder}", XplaneInstallationLocator.GetMiretroPluginDirectory(plugin.Path));
                Directory.Delete(XplaneInstallationLocator.GetMiretroPluginDirectory(plugin.Path), recursive: true);
            }
            Progress = 30;

            if (OperatingSystem.IsWindows())
            {
                WindowsShortcut.TryDeleteShortcutArtifacts();
                WindowsUninstallerRegistration.Unregister();
            }
            else
            {
                LinuxDesktopEntry.Remove();
            }
            Progress = 50;

            await Task.Run(() => DeleteAppData(appData));
            Progress = 100;
            _finish.FinishMessage = $"mireTro was removed from {appData}"
                + (plugins.Count > 0 ? $" and from {plugins.Count} X-Plane installation(s)." : ".");
            IsComplete = true;
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Uninstall failed");
            ErrorMessage = "The uninstall did not finish: " + ex.Message;
        }
        finally
        {
            IsUninstalling = false;
        }
    }

    /// <summary>
    /// Deletes the folder. A running uninstaller inside it can't delete itself on Windows, so
    /// there the rest is removed and a command removes the folder once this process has exited.
    /// </summary>
    private static void DeleteAppData(string appData)
    {
        var self = Environment.ProcessPath;
        var full = Path.GetFullPath(appData).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        if (!OperatingSystem.IsWindows() || self is null || !self.StartsWith(full, StringComparison.OrdinalIgnoreCase))
        {
            Directory.Delete(appData, recursive: true);
            return;
        }

        foreach (var entry in Directory.EnumerateFileSystemEntries(appData))
        {
            if (string.Equals(entry, self, StringComparison.OrdinalIgnoreCase)) continue;
            if (Directory.Exists(entry)) Directory.Delete(entry, true); else File.Delete(entry);
        }
        Process.Start(new ProcessStartInfo("cmd.exe", $"/c ping -n 3 127.0.0.1 > nul & rmdir /s /q \"{appData}\"")
        {
            CreateNoWindow = true,
            UseShellExecute = false,
        });
    }
}
