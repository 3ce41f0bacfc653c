using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using mireTro.Installer.Io;
using mireTro.Installer.ViewModels.Updater;
using mireTro.PluginReload.Net;
using Quamerio.Miretro.Shared.MessageBox;

namespace mireTro.Installer.ViewModels.Updater.Steps;

public partial class StepThree_UpdateViewModel : ObservableObject, IStepViewModel
{
  [ObservableProperty]
  private bool _isInstalling;

  [ObservableProperty]
  private bool _isProgressIndeterminate;

  [ObservableProperty]
  private double _progress;

  [ObservableProperty]
  private string _progressText = "";

  [ObservableProperty]
  [NotifyPropertyChangedFor(nameof(IsValid))]
  private bool _updateComplete;

  private readonly string? _appPath;
  private readonly string? _pluginEndpoint;
  private readonly WizardStateService _stateService;
  private readonly MessageBoxOverlayViewModel _messageBoxOverlay;

  public StepThree_UpdateViewModel(
    WizardStateService stateService,
    MessageBoxOverlayViewModel messageBoxOverlay,
    string? appPath = null,
    string? pluginEndpoint = null)
  {
    _appPath = appPath;
    _pluginEndpoint = pluginEndpoint;
    _stateService = stateService;
    _messageBoxOverlay = messageBoxOverlay;
    CompleteCommand = new AsyncRelayCommand(HandleBeginInstall, () => !UpdateComplete);
  }

  public bool IsValid => UpdateComplete;
  public System.Windows.Input.ICommand CompleteCommand { get; }

  private async Task HandleBeginInstall()
  {
    // Any exception thrown in this block is caught by TryExecuteAsync, which resets progress and
    // shows it under the title "UPDATE FAILED" instead of letting it escape the command.
    await TryExecuteAsync(async () =>
    {
      IsInstalling = true;
      // Waiting for other processes has no measurable progress, so the bar stays indeterminate
      // until the waits and the probe are done.
      IsProgressIndeterminate = true;
      UpdateComplete = false;

      // Hot-reload parameters, if the endpoint was supplied and is well formed.
      // A missing or malformed endpoint is not an error; the installer falls
      // back to closing the target running instances as usual.
      var endpoint = ParsePluginEndpoint();

      // Installing the plugin over a running simulator requires closing it... unless
      // the endpoint target can be reloaded in place. That is probed below.
      // When the probe succeeds, both applications can stay open: the simulator
      // merely reloads the plugin afterwards.
      await RunningApplicationGuard.WaitForBlockingProcessesToExitAsync(
        message =>
        {
          ProgressText = message;
          Progress = 0;
        },
        _appPath,
        ignoreXplane: endpoint is not null);

      // Stays null when no endpoint was given or the probe fails. The plugin is then only replaced
      // on disk and never reloaded.
      PluginHotReloadTarget? hotReloadTarget = null;
      if (endpoint is not null)
      {
        ProgressText = "Checking the mireTro plugin in X-Plane...";

        hotReloadTarget = await PluginHotReload.TryPrepareAsync(
          endpoint,
          _stateService.XplaneInstances.ToList());

        // The first wait ran with ignoreXplane set to true, which may have left X-Plane
        // open. Once the probe fails, the plugin can no longer be swapped in place, so the
        // installer waits again without that allowance.
        if (hotReloadTarget is null)
        {
          Log.Information(
            "Falling back to waiting for X-Plane to close before replacing the plugin");
          await RunningApplicationGuard.WaitForBlockingProcessesToExitAsync(
            message =>
            {
              ProgressText = message;
              Progress = 0;
            },
            _appPath,
            ignoreXplane: false);
        }
      }

      IsProgressIndeterminate = false;

      if (!EmbeddedPayload.HasClient)
      {
        throw new ApplicationException("This installer does not contain the mireTro client package.");
      }

      // The plugin payload is only required when at least one X-Plane installation is selected. A
      // client-only installer still works when none are.
      if (_stateService.XplaneInstances.Count > 0 && !EmbeddedPayload.HasPlugin)
      {
        throw new ApplicationException("This installer does not contain the mireTro plugin package.");
      }

      // Set the AppData path for installation and downloads
      PathProvider.SetAppDataPath(PathProvider.ResolveWindowsAppDataPath(_appPath));

      // Create the AppData directory if it does not exist yet; it is the install location
      if (!Directory.Exists(PathProvider.AppDataPath))
      {
        Directory.CreateDirectory(PathProvider.AppDataPath);
      }
      string installDir = PathProvider.AppDataPath;

      // These are declared outside the try so the finally below can dispose whatever was opened
      // before a failure.
      Stream? pluginPackageStream = null;
      ZipArchive? pluginArchive = null;
      PluginUpdateSet? pluginUpdate = null;
      string? pluginReloadProblem = null;
      try
      {
        // Do all fallible package work before touching either installed client. If the
        // plugin payload is corrupt or cannot be staged, leave both the current client
        // and existing plugin files untouched.
        if (_stateService.XplaneInstances.Count > 0)
        {
          pluginPackageStream = EmbeddedPayload.OpenPlugin();
          pluginArchive = PackageArchive.Open(pluginPackageStream, "mireTro plugin package");

          // Staging reads the whole archive for every selected installation before either client
          // is touched. A corrupt plugin payload therefore aborts with nothing changed.
          pluginUpdate = await PluginUpdateSet.StageAsync(
            pluginArchive,
            _stateService.XplaneInstances.ToList(),
            new InlineProgress<(string Folder, int Percent)>(p =>
            {
              ProgressText = $"Preparing Plugin for {Path.GetFileName(p.Folder)}: {p.Percent}%";
              Progress = p.Percent;
            }));

          Log.Information(
            "Plugin package staged for {Count} X-Plane installation(s)",
            pluginUpdate.Transactions.Count);
        }

        if (OperatingSystem.IsLinux())
        {
          // The name the install wizard gave the client, so the installed client is replaced.
          var clientPath = Path.Combine(installDir, AppImageLaunchConfigWriter.ClientFileName);
          // The random suffix keeps a leftover file from an earlier failed run from colliding with
          // this one. Keeping it in the same directory lets the move below replace the file in one
          // step.
          var tempClientPath = $"{clientPath}-{Guid.NewGuid()}.tmp";

          // Write the client to a temporary file next to its final location, then move it
          // over the existing one, so a failed copy leaves the current client in place.
          try
          {
            await using (var clientPackageStream = EmbeddedPayload.OpenClient())
            {
              await EmbeddedPayload.CopyToFileAsync(clientPackageStream, tempClientPath, new InlineProgress<int>(p =>
              {
                ProgressText = $"Installing Client: {p}%";
                Progress = p;
              }));
            }

            MakeExecutable(tempClientPath);
            // Overwriting replaces the existing client only after the new copy has been fully
            // written.
            File.Move(tempClientPath, clientPath, true);
          }
          catch
          {
            // The temporary file is removed on any failure, and the original exception is then
            // rethrown unchanged.
            File.Delete(tempClientPath);
            throw;
          }

          PathProvider.SetInstalledClientPath(clientPath);
          LinuxDesktopEntry.CreateOrUpdate(clientPath);
        }
        else if (OperatingSystem.IsMacOS())
        {
          // On macOS, copy the .app bundle zip to a temporary directory, extract it there
          // and move the bundle to the application path, or to the install directory when
          // no application path was given.
          var tempDir = Path.Combine(Path.GetTempPath(), $"mireTro-bundle-{Guid.NewGuid()}");
          Directory.CreateDirectory(tempDir);
          var tempBundlePath = Path.Combine(tempDir, "client.zip");
          try
          {
            await using (var clientPackageStream = EmbeddedPayload.OpenClient())
            {
              await EmbeddedPayload.CopyToFileAsync(clientPackageStream, tempBundlePath, new InlineProgress<int>(p =>
              {
                ProgressText = $"Preparing Client: {p}%";
                Progress = p;
              }));
            }

            ProgressText = "Installing Client...";
            Progress = 0;

            var stagingDir = Path.Combine(tempDir, "extracted");
            Directory.CreateDirectory(stagingDir);

            await ExtractAppBundleAsync(tempBundlePath, stagingDir);

            // Only the first .app directory found at the top level of the extracted tree is
            // installed.
            var bundlePath = Directory.GetDirectories(stagingDir, "*.app").FirstOrDefault()
              ?? throw new ApplicationException("Extracted bundle does not contain a .app directory.");

            var bundleName = Path.GetFileNameWithoutExtension(bundlePath);
            var executablePath = Path.Combine(bundlePath, "Contents", "MacOS", bundleName);
            if (File.Exists(executablePath))
              MakeExecutable(executablePath);

            // An explicit application path takes priority. Otherwise the bundle keeps its own name
            // inside the install directory.
            var systemApplications = !string.IsNullOrWhiteSpace(_appPath)
              ? _appPath
              : Path.Combine(installDir, Path.GetFileName(bundlePath));

            // Replace any existing .app at the destination.
            if (Directory.Exists(systemApplications))
              Directory.Delete(systemApplications, recursive: true);

            Directory.Move(bundlePath, systemApplications);
            PathProvider.SetInstalledClientPath(systemApplications);
          }
          finally
          {
            // Always clean up the temporary directory; on success the bundle has already moved out.
            Directory.Delete(tempDir, recursive: true);
          }
        }
        else
        {
          await using var clientPackageStream = EmbeddedPayload.OpenClient();
          using var archive = PackageArchive.Open(clientPackageStream, "mireTro client package");

          var appDir = Path.Combine(installDir, "Application");

          // Extract to the Application directory
          await archive.ExtractToDirectoryAsync(appDir, true, new InlineProgress<int>(p =>
          {
            ProgressText = $"Installing Client: {p}%";
            Progress = p;
          }));

          PathProvider.SetInstalledClientPath(Path.Combine(appDir, "mireTro.exe"));
        }

        // Plugin files are replaced only after the client has been safely published.
        // If plugin staging failed earlier, the exception escaped this method before any
        // installed plugin files were touched.
        if (pluginUpdate is not null)
        {
          ProgressText = "Installing Plugin...";
          Progress = 0;

          // Files are committed before any reload, because the running plugin must find the new
          // files when it reloads.
          pluginUpdate.CommitAll();

          try
          {
            if (hotReloadTarget is not null)
            {
              pluginReloadProblem = await ReloadPluginAsync(
                pluginUpdate,
                hotReloadTarget,
                EmbeddedPayload.Version);
            }
          }
          finally
          {
            // Transactions are finished even when the reload throws. A reload failure therefore
            // never undoes files that are already committed.
            pluginUpdate.FinishAll();
          }
        }
      }
      finally
      {
        // Disposal runs in reverse order of creation: the update set, then the archive, then the
        // underlying stream.
        pluginUpdate?.Dispose();
        pluginArchive?.Dispose();
        pluginPackageStream?.Dispose();
      }

      // Install the notification sounds to AppData
      ProgressText = "Installing Notification Sounds...";
      NotificationSoundsInstaller.CopyToAppData();

      if (_stateService.RemoveLegacyDesktopClient)
      {
        await LegacyDesktopClientCleaner.RemoveDetectedAsync(message =>
        {
          ProgressText = message;
          // The progress bar is pinned near the end while the legacy client is being removed.
          Progress = 95;
        });
      }

      // Register an "Add or Remove Programs" entry (Windows only; Linux has its desktop entry).
      if (OperatingSystem.IsWindows())
        await WindowsUninstallerRegistration.RegisterAsync();

      // Show restart prompt if a plugin reload was attempted but could not be confirmed.
      if (pluginReloadProblem is not null)
      {
        _messageBoxOverlay.Button = MessageBoxButton.Ok;
        // A failed reload is reported but does not fail the update, because the files are already
        // installed.
        await _messageBoxOverlay.ShowAsync(pluginReloadProblem, "RESTART X-PLANE");
      }

      // Final state is set on the UI thread so the bound controls update together. UpdateComplete
      // also turns IsValid on.
      await Dispatcher.UIThread.InvokeAsync(() =>
      {
        ProgressText = "Update complete!";
        Progress = 100;
        UpdateComplete = true;
        IsInstalling = false;
      });
    }, "UPDATE FAILED");
  }

  /// <summary>
  /// Returns the hot-reload endpoint supplied on the command line, if any. An unparsable
  /// value is logged and ignored: hot reload is an optimization, not a requirement.
  /// </summary>
  /// <remarks>
  /// An endpoint proves only that an mireTro plugin is loaded. Whether the selected X-Plane
  /// installations match the endpoint's edition is decided further down.
  /// </remarks>
  private PluginEndpoint? ParsePluginEndpoint()
  {
    if (string.IsNullOrWhiteSpace(_pluginEndpoint))
      return null;

    // With no installation selected, the plugin is never replaced, so probing the running plugin
    // would gain nothing.
    if (_stateService.XplaneInstances.Count == 0)
    {
      // X-Plane is still running in this case, so no hot reload target would validate;
      // skip the probe rather than disconnect the client for nothing.
      Log.Information(
        "Plugin endpoint {Endpoint} ignored: no X-Plane installation selected",
        _pluginEndpoint);
      return null;
    }

    if (PluginEndpoint.TryParse(_pluginEndpoint, out var endpoint))
      return endpoint;

    Log.Warning(
      "Ignoring invalid --plugin-endpoint value {Endpoint}; X-Plane will have to be closed",
      _pluginEndpoint);
    return null;
  }

  /// <summary>
  /// Hands the staged plugin update to the running mireTro plugin and waits for the new
  /// copy to publish its identity, returning a restart prompt when that cannot be confirmed.
  /// </summary>
  /// <remarks>
  /// The files themselves were committed by the caller before this runs. The caller
  /// finishes the transactions once this settles.
  /// </remarks>
  private async Task<string?> ReloadPluginAsync(
    PluginUpdateSet pluginUpdate,
    PluginHotReloadTarget target,
    string expectedVersion)
  {
    // First throws if no staged transaction matches the target folder. The target must be one of
    // the selected installations, which were also passed to TryPrepareAsync.
    if (!pluginUpdate.Transactions.First(t => t.XPlaneFolder == target.XplaneFolder).Transaction.HasChanges)
    {
      // Same package as the loaded plugin (a repair install, for instance). The running
      // build is already that version, so there is nothing to reload.
      Log.Information("Plugin files were already up to date; no reload needed");
      return null;
    }

    // How long the reload takes is unknown, so the bar is indeterminate until ReloadAsync returns.
    IsProgressIndeterminate = true;
    ProgressText = "Reloading the mireTro plugin in X-Plane...";

    Log.Information("Plugin files replaced; requesting plugin reload");
    var reload = await PluginHotReload.ReloadAsync(target, expectedVersion);
    IsProgressIndeterminate = false;

    if (reload.Success)
    {
      ProgressText = "Plugin reloaded.";
      return null;
    }

    Log.Warning("Plugin hot reload failed: {Message}", reload.Message);
    // A non-null return is the signal to the caller to show the restart prompt after installation
    // finishes.
    return reload.Message
      + "\n\nThe update has been installed. Restart X-Plane, or reload plugins from the Plugin Admin, for the new mireTro plugin to take effect.";
  }

  private async Task TryExecuteAsync(
    Func<Task> action,
    string title = "ERROR")
  {
    try
    {
      await action();
    }
    catch (Exception ex)
    {
      // UpdateComplete is cleared on failure so IsValid stays false and the step cannot be passed.
      Progress = 0;
      ProgressText = "";
      IsProgressIndeterminate = false;
      UpdateComplete = false;

      Log.Error(ex, "Installation failed");

      _messageBoxOverlay.Button = MessageBoxButton.Ok;
      await _messageBoxOverlay.ShowAsync(ex.Message, title);
    }
    finally
    {
      // IsInstalling is cleared on both paths. The success path also clears it itself on the UI
      // thread.
      IsProgressIndeterminate = false;
      IsInstalling = false;
    }
  }

  /// <summary>
  /// Sets the executable permission on a file (not needed on Windows).
  /// </summary>
  private static void MakeExecutable(string filePath)
  {
    if (OperatingSystem.IsWindows())
      return;
    File.SetUnixFileMode(filePath, File.GetUnixFileMode(filePath)
      | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute);
  }

  /// <summary>
  /// Extracts a macOS .app bundle zip file with proper permission preservation using ditto.
  /// </summary>
  private static async Task ExtractAppBundleAsync(string zipPath, string destDir)
  {
    using var process = new Process();

    process.StartInfo.FileName = "ditto";
    // -x extracts the archive, -k treats it as a zip file.
    process.StartInfo.ArgumentList.Add("-x");
    process.StartInfo.ArgumentList.Add("-k");
    process.StartInfo.ArgumentList.Add(zipPath);
    process.StartInfo.ArgumentList.Add(destDir);
    process.StartInfo.UseShellExecute = false;
    process.StartInfo.RedirectStandardError = true;

    process.Start();

    await process.WaitForExitAsync();

    // Standard error is only read when ditto reports a non-zero exit, and its text is put into the
    // thrown message.
    if (process.ExitCode != 0)
    {
      string errorOutput = await process.StandardError.ReadToEndAsync();
      throw new ApplicationException($"Failed to extract client bundle (ditto exit {process.ExitCode}): {errorOutput}");
    }
  }
}
