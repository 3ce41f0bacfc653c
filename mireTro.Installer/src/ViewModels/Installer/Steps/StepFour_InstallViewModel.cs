/*
 * Runs the installer's final wizard step: one command starts the install and drives progress
 * properties that the view binds to. The run first waits for blocking processes, then places the
 * client in a platform-specific way (zip on Windows, executable file on Linux, app bundle on
 * macOS). It then extracts the plugin into every folder in XplaneInstances unless skipped, copies
 * notification sounds, optionally removes the legacy client, and on Windows registers the
 * uninstaller and creates shortcuts. InstallComplete is the shared flag: it feeds IsValid and the
 * command's CanExecute, and TryExecuteAsync resets the state on failure so the step can be run
 * again.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Io;

namespace mireTro.Installer.ViewModels.Installer.Steps;

public partial class StepFour_InstallViewModel : ObservableObject, IStepViewModel
{
  /// <summary>
  /// Supplies the install folder, the plugin target folders and the user's options, all read during
  /// the install run.
  /// </summary>
  private readonly WizardStateService _stateService;
  private readonly MessageBoxOverlayViewModel _messageBoxOverlay;

  [ObservableProperty]
  private bool _isInstalling;

  [ObservableProperty]
  private bool _isProgressIndeterminate;

  [ObservableProperty]
  private double _progress;

  [ObservableProperty]
  private string _progressText = "";

  /// <summary>
  /// NotifyPropertyChangedFor makes IsValid raise a change along with InstallComplete, so the
  /// wizard sees the step become valid.
  /// </summary>
  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(IsValid))]
  private bool _installComplete;

  public StepFour_InstallViewModel(
    WizardStateService stateService,
    MessageBoxOverlayViewModel messageBoxOverlay)
  {
    _stateService = stateService;
    _messageBoxOverlay = messageBoxOverlay;

    // The command can only run while InstallComplete is false, so it is disabled after a
    // successful install and enabled again after a failure.
    CompleteCommand = new AsyncRelayCommand(
      HandleBeginInstall,
      () => !InstallComplete);
  }

  public bool IsValid => InstallComplete;

  public System.Windows.Input.ICommand CompleteCommand { get; }

  /// <summary>
  /// AsyncRelayCommand does not watch properties itself, so CanExecute must be re-evaluated
  /// whenever InstallComplete changes.
  /// </summary>
  partial void OnInstallCompleteChanged(bool value)
  {
    ((AsyncRelayCommand)CompleteCommand).NotifyCanExecuteChanged();
  }

  private async Task HandleBeginInstall()
  {
    await TryExecuteAsync(async () =>
    {
      IsInstalling = true;
      IsProgressIndeterminate = true;
      InstallComplete = false;

      // While blocking processes are running, each status message replaces the text and Progress
      // stays at 0 in indeterminate mode.
      await RunningApplicationGuard.WaitForBlockingProcessesToExitAsync(message =>
      {
        ProgressText = message;
        Progress = 0;
      });

      IsProgressIndeterminate = false;

      // Extract client to controlled location.
      if (!EmbeddedPayload.HasClient)
        throw new ApplicationException("This installer does not contain the mireTro client package.");

      // Setting AppDataPath first matters because the Linux and macOS branches build their paths
      // from it.
      PathProvider.SetAppDataPath(_stateService.MiretroInstallFolder);
      if (!Directory.Exists(PathProvider.AppDataPath))
        Directory.CreateDirectory(PathProvider.AppDataPath);

      // Only the Windows branch assigns this, so the registry and shortcut block further down runs
      // only on Windows.
      string? clientPath = null;
      if (OperatingSystem.IsWindows())
      {
        await using (var payload = EmbeddedPayload.OpenClient())
        {
          using var archive = new ZipArchive(payload, ZipArchiveMode.Read);
          await ZipArchiveExtensions.ExtractToDirectoryAsync(
            archive,
            Path.Combine(_stateService.MiretroInstallFolder, "Application"),
            true,
            new Progress<int>(p =>
            {
              ProgressText = $"Installing Client: {p}%";
              Progress = p;
            }));
          // Assumes the archive puts mireTro.exe directly under the Application folder.
          clientPath = Path.Combine(_stateService.MiretroInstallFolder, "Application", "mireTro.exe");
          PathProvider.SetInstalledClientPath(clientPath);
        }
      }
      else if (OperatingSystem.IsLinux())
      {
        var imagePath = Path.Combine(PathProvider.AppDataPath, AppImageLaunchConfigWriter.ClientFileName);
        // Copying to a sibling temp file and then moving it means imagePath is only replaced by a
        // complete file that has already been made executable.
        var tempDestination = imagePath + ".installing";
        try
        {
          await using (var payload = EmbeddedPayload.OpenClient())
          {
            await EmbeddedPayload.CopyToFileAsync(payload, tempDestination, new Progress<int>(p =>
            {
              ProgressText = $"Installing Client: {p}%";
              Progress = p;
            }));
          }
          MakeExecutable(tempDestination);
          File.Move(tempDestination, imagePath, overwrite: true);
        }
        catch
        {
          // Removes the partial temp file before rethrowing, so TryExecuteAsync still reports the
          // original error.
          File.Delete(tempDestination);
          throw;
        }
        PathProvider.SetInstalledClientPath(imagePath);
        LinuxDesktopEntry.CreateOrUpdate(imagePath);
      }
      else if (OperatingSystem.IsMacOS())
      {
        var stagingDir = Path.Combine(PathProvider.AppDataPath, "staging");
        // The staging folder holds both the copied zip and its extracted contents, and the finally
        // block removes it whether the install succeeds or fails.
        Directory.CreateDirectory(stagingDir);
        var zipPath = Path.Combine(stagingDir, AppImageLaunchConfigWriter.ClientFileName);
        try
        {
          await using (var payload = EmbeddedPayload.OpenClient())
          {
            await EmbeddedPayload.CopyToFileAsync(payload, zipPath, new Progress<int>(p =>
            {
              ProgressText = $"Preparing Client: {p}%";
              Progress = p;
            }));
          }
          ProgressText = "Installing Client...";
          Progress = 0;
          var extractDir = Path.Combine(stagingDir, "extracted");
          Directory.CreateDirectory(extractDir);
          await ExtractAppBundleAsync(zipPath, extractDir);

          var appBundle = Directory.GetDirectories(extractDir, "*.app").FirstOrDefault()
            ?? throw new ApplicationException("Extracted bundle does not contain a .app directory.");

          // The executable inside a bundle is named after the bundle, e.g. "mireTro.app" gives
          // Contents/MacOS/mireTro.
          var exe = Path.Combine(appBundle, "Contents", "MacOS",
            Path.GetFileNameWithoutExtension(appBundle));
          if (File.Exists(exe))
            MakeExecutable(exe);

          var installedBundle = Path.Combine(_stateService.MiretroInstallFolder, Path.GetFileName(appBundle));
          // Directory.Move throws if the destination exists, so an earlier bundle with the same
          // name is deleted first.
          if (Directory.Exists(installedBundle))
            Directory.Delete(installedBundle, recursive: true);
          Directory.Move(appBundle, installedBundle);
          PathProvider.SetInstalledClientPath(installedBundle);
        }
        finally
        {
          Directory.Delete(stagingDir, recursive: true);
        }
      }

      // Install plugin
      if (!_stateService.SkipPluginInstall)
      {
        if (!EmbeddedPayload.HasPlugin)
          throw new ApplicationException("This installer does not contain the mireTro plugin package.");

        // One archive is opened and reused for every instance, so progress restarts from 0 for
        // each folder it is extracted into.
        await using var pluginPayload = EmbeddedPayload.OpenPlugin();
        using var zip = new ZipArchive(pluginPayload, ZipArchiveMode.Read);
        foreach (var instance in _stateService.XplaneInstances)
        {
          // Each plugin goes under the instance's Resources/plugins folder.
          var pluginDir = Path.Combine(instance, "Resources/plugins");
          await ZipArchiveExtensions.ExtractToDirectoryAsync(zip, pluginDir, true,
            new Progress<int>(p =>
            {
              ProgressText = $"Installing Plugin: {p}%";
              Progress = p;
            }));
        }
      }

      ProgressText = "Installing Notification Sounds...";
      NotificationSoundsInstaller.CopyToAppData();

      if (_stateService.RemoveLegacyDesktopClient)
      {
        await LegacyDesktopClientCleaner.RemoveDetectedAsync(message =>
        {
          ProgressText = message;
          // Progress is held at 95 while cleanup messages are shown, since cleanup reports text
          // only.
          Progress = 95;
        });
      }

      // Windows registry + shortcuts
      if (!string.IsNullOrWhiteSpace(clientPath))
      {
        await WindowsUninstallerRegistration.RegisterAsync();
        await WindowsShortcut.TryCreateAppDataAsync(clientPath);
        await WindowsShortcut.TryCreateDebugAppDataAsync(clientPath);
        if (_stateService.CreateDesktopShortcut)
          await WindowsShortcut.TryCreateDesktopAsync(clientPath);
        if (_stateService.CreateStartMenuShortcut)
          await WindowsShortcut.TryCreateStartMenuAsync(clientPath);
      }

      // The final state is set on the Avalonia UI thread, and InstallComplete then enables the
      // wizard and disables the command.
      await Dispatcher.UIThread.InvokeAsync(() =>
      {
        ProgressText = "Installation complete!";
        Progress = 100;
        InstallComplete = true;
        IsInstalling = false;
      });
    }, "INSTALLATION FAILED");
  }

    /// <summary>
    /// Adds execute permission for user, group and other on top of the existing mode, so 0644
    /// becomes 0755; it returns early on Windows, where Unix file modes are not supported.
    /// </summary>
    private static void MakeExecutable(string filePath)
    {
      if (OperatingSystem.IsWindows())
        return;
      File.SetUnixFileMode(filePath, File.GetUnixFileMode(filePath)
        | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
    }

    /// <summary>
    /// Every failure ends here: the progress display is cleared, the exception is logged, and its
    /// message is shown under the given title, with a single OK button.
    /// </summary>
    private async Task TryExecuteAsync(Func<Task> action, string title = "ERROR")
    {
      try
      {
        await action();
      }
      catch (Exception ex)
      {
        Progress = 0;
        ProgressText = "";
        IsProgressIndeterminate = false;
        // Setting this to false keeps IsValid false and lets the command run again as a retry.
        InstallComplete = false;
        Log.Error(ex, "Installation failed");
        _messageBoxOverlay.Button = MessageBoxButton.Ok;
        await _messageBoxOverlay.ShowAsync(ex.Message, title);
      }
      finally
      {
        // Runs on both success and failure, so the view always leaves the installing state.
        IsProgressIndeterminate = false;
        IsInstalling = false;
      }
    }

    /// <summary>
    /// Uses the macOS-native <c>ditto</c> tool to extract an app bundle into
    /// the given directory.
    /// </summary>
    private static async Task ExtractAppBundleAsync(string zipPath, string destDir)
    {
      // Runs ditto with -x -k to unpack the zip while keeping bundle metadata and permissions;
      // ArgumentList passes paths containing spaces as single arguments.
      using var process = new Process();
      process.StartInfo = new ProcessStartInfo
      {
        FileName = "ditto",
        UseShellExecute = false,
        RedirectStandardError = true,
      };
      process.StartInfo.ArgumentList.Add("-x");
      process.StartInfo.ArgumentList.Add("-k");
      process.StartInfo.ArgumentList.Add(zipPath);
      process.StartInfo.ArgumentList.Add(destDir);
      process.Start();
      await process.WaitForExitAsync();
      if (process.ExitCode != 0)
      {
        // Standard error is read only when ditto fails, so its text can go into the exception
        // message shown to the user.
        var error = await process.StandardError.ReadToEndAsync();
        throw new ApplicationException($"Failed to extract client bundle (ditto exit {process.ExitCode}): {error}");
      }
    }
  }
