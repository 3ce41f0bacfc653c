/*
 * Boots the desktop application: it installs global exception handlers, refuses a second instance,
 * prepares the app data folder, logging and configuration, then shows a startup window while
 * remote configuration and the aircraft type database load, before switching to the main window
 * and loading plugins. A version check then runs in the background and can end the process to hand
 * over to an updater. Startup failures and unhandled exceptions flow through HandleError or the
 * exception handlers into ShowErrorAsync, which shows a message box and may call Shutdown. On
 * exit, X-Plane state is cleared and the session end is raised before the service container is
 * disposed.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Avalonia.Threading;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Container;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Logging;
using Quamerio.Miretro.Networking.TypeCodes;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.PluginSdk;
using Quamerio.Miretro.Ui;
using Quamerio.Miretro.Ui.MessagesArea;
using Quamerio.Miretro.Ui.Startup;
using Quamerio.Miretro.Ui.Themes;
using Quamerio.Miretro.Ui.Update;
using Quamerio.Miretro.Updates;
using Quamerio.Miretro.Ui.Views;
using Quamerio.Miretro.Ui.ViewModels;
using Quamerio.Miretro.Voice;
using Quamerio.Miretro.Shared.MessageBox;

namespace Quamerio.Miretro;

public class App : Application
{
    /// <summary>
    /// Kept in a static field so the handle stays open for the whole process; a second instance
    /// then sees the named mutex as already existing.
    /// </summary>
    private static Mutex s_singleInstanceMutex;

    /// <summary>
    /// Resolved once at construction from the executable path; it is created on disk and handed to
    /// PathProvider during startup.
    /// </summary>
    private readonly string _appDataPath = PathProvider
        .ResolveWindowsAppDataPath(Environment.ProcessPath);

    private ServiceProvider _serviceProvider;

    private StartupWindow _startupWindow;

    public override void Initialize()
    {
        // Registered before XAML loads, so failures during loading and startup are already logged
        // and shown.
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        Dispatcher.UIThread.UnhandledException += UIThread_UnhandledException;

        AvaloniaXamlLoader.Load(this);
        AppStyles.Register(this);
    }

    /// <summary>
    /// Declared async void, so nothing awaits it; the outer catch is the only thing that reports a
    /// startup failure.
    /// </summary>
    public override async void OnFrameworkInitializationCompleted()
    {
        try
        {
            // Without a classic desktop lifetime there are no windows to manage, so startup stops
            // after the base call.
            if (ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            {
                base.OnFrameworkInitializationCompleted();
                return;
            }

            //Handle the exit so we can clean up things first
            desktop.Exit += OnExit;

            // A second copy shuts down at once, before it touches the app data folder, logging or
            // configuration.
            if (IsAlreadyRunning())
            {
                Shutdown();
                return;
            }

            if (!Directory.Exists(_appDataPath))
            {
                try
                {
                    Directory.CreateDirectory(_appDataPath);
                }
                catch (Exception e)
                {
                    HandleError(
                        e,
                        "Failed to create app data directory",
                        true);
                    // HandleError was called with fatal set, so its error dialog ends the
                    // application; returning here stops the rest of startup.
                    return;
                }
            }

            // Set before the service container and logging are created, so they read the final app
            // data location from PathProvider.
            PathProvider.SetAppDataPath(_appDataPath);

            var args = ParseArguments(desktop.Args ?? System.Array.Empty<string>());
            // Presence alone turns the option on; any value after "--dsg" is ignored.
            AppRuntimeOptions.UseDownstairsGeekServers = args.ContainsKey("--dsg");

            // Must exist before SetupLogging, which resolves ErrorToEventSink from it and throws
            // InvalidOperationException if it is null.
            _serviceProvider = new ServiceProvider();

            SetupLogging(args.ContainsKey("--debug"));

            var appVersion = Assembly.GetEntryAssembly()?
                .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?
                .InformationalVersion;
            Log.Information("mireTro version {InformationalVersion} starting up", appVersion);

            if (AppRuntimeOptions.UseDownstairsGeekServers)
            {
                Log.Information(
                    "DSG startup override enabled. Using FSD host {FsdHost} and voice URL {VoiceUrl}",
                    "e.altservers.example",
                    "https://mirolor.altservers.example");
            }

            // A missing config file writes the defaults to disk; any other load error is logged
            // and the defaults are saved over the file.
            var config = _serviceProvider.GetService<IMiretroConfig>();
            try
            {
                config.LoadConfig();
            }
            catch (FileNotFoundException)
            {
                config.SaveConfig();
            }
            catch (Exception e)
            {
                Log.Error("Unable to load app config, using default: {ExMessage}", e.Message);
                config.SaveConfig();
            }

            AppearanceResources.Apply(config);

            // Assign the startup window as the application's main window
            _startupWindow = _serviceProvider.GetService<StartupWindow>();
            desktop.MainWindow = _startupWindow;
            _startupWindow.Show();
            _startupWindow.Activate();

            // Position on last known screen if available
            if (config.MainWindowPosition != null)
            {
                // The saved position only chooses the screen: the screen whose working area holds
                // that point, else the primary screen. The window is then centred in that area.
                // For example, with area X 1920 and width 1920 and a window 600 wide, X is 1920 +
                // (1920 - 600) / 2 = 2580.
                var point = new PixelPoint(config.MainWindowPosition.X, config.MainWindowPosition.Y);
                var screen = _startupWindow.Screens.All.FirstOrDefault(s => s.WorkingArea.Contains(point))
                             ?? _startupWindow.Screens.Primary;
                if (screen != null)
                {
                    var area = screen.WorkingArea;
                    _startupWindow.Position = new PixelPoint(
                        (int)(area.X + (area.Width - _startupWindow.Width) / 2),
                        (int)(area.Y + (area.Height - _startupWindow.Height) / 2));
                }
            }

            try
            {
                var appConfigurationProvider = _serviceProvider.GetService<IAppConfigurationProvider>();
                // An empty value, as when "--config-url" is followed by another flag or ends the
                // arguments, keeps the provider's own URL.
                if (args.TryGetValue("--config-url", out var configurationUrl) && configurationUrl.Length > 0)
                    appConfigurationProvider.ConfigurationUrl = configurationUrl;
                await appConfigurationProvider.Initialize();
            }
            catch (Exception e)
            {
                HandleError(e, "Error initializing app configuration provider", true);
                return;
            }

            // The type database download runs while the startup window is still shown; the window
            // closes only after it returns.
            await UpdateAircraftTypes();
            _startupWindow.Close();

            // Build metadata after '+' is dropped, so "1.2.3+abc" is shown as "mireTro 1.2.3"; a
            // null version shows just "mireTro ".
            var cleaned = appVersion ?? string.Empty;
            var plusIdx = cleaned.IndexOf('+');
            if (plusIdx >= 0) cleaned = cleaned.Substring(0, plusIdx);

            // Resolved here, before the main window exists, and the results are discarded.
            _serviceProvider.GetService<IVoiceManager>();
            _serviceProvider.GetService<PluginBroker>();

            desktop.MainWindow = _serviceProvider.GetService<MainWindow>();
            // Posted once the main window's Messages tab, which shows it, exists.
            EventBus.Instance.Notify($"mireTro {cleaned}", MessageType.Info, false);
            desktop.MainWindow.Show();
            desktop.MainWindow.Activate();

            // Plugins load only after the main window is shown.
            _serviceProvider.GetService<IPluginManager>().LoadPlugins();

            // Discarded on purpose: startup does not wait for the check, and RunVersionCheckAsync
            // catches its own errors, so the task never faults.
            _ = RunVersionCheckAsync(desktop, config);

            base.OnFrameworkInitializationCompleted();
        }
        catch (Exception ex)
        {
            HandleError(ex, "Unhandled Exception", true);
        }
    }

    /// <summary>
    /// Only tokens that start with "--" become keys. A key takes the next token as its value unless
    /// that token is also a flag, in which case its value is empty. For example, "--config-url abc
    /// --debug" gives {"--config-url": "abc", "--debug": ""}. A repeated key keeps its last value,
    /// and a stray token with no key before it is skipped.
    /// </summary>
    private static Dictionary<string, string> ParseArguments(string[] args)
    {
        var parsedArgs = new Dictionary<string, string>();

        for (int i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("--"))
                continue;

            var key = args[i];
            if (i + 1 < args.Length && !args[i + 1].StartsWith("--"))
            {
                parsedArgs[key] = args[i + 1];
                i++;
            }
            else
            {
                parsedArgs[key] = string.Empty;
            }
        }

        return parsedArgs;
    }

    /// <summary>
    /// Runs detached from startup. It does nothing when the app is up to date or the check throws.
    /// Otherwise it shows the update overlay and then quits, returns, or downloads and launches the
    /// updater according to the user's choice.
    /// </summary>
    private async Task RunVersionCheckAsync(
        IClassicDesktopStyleApplicationLifetime desktop,
        IMiretroConfig miretroConfig)
    {
        try
        {
            var checker = _serviceProvider.GetService<IVersionChecker>();
            var executor = _serviceProvider.GetService<IUpdateExecutor>();
            // Both casts rely on OnFrameworkInitializationCompleted having set the main window and
            // its view model before this runs.
            var mainWindow = (MainWindow)desktop.MainWindow!;
            var mainVm = (MainWindowViewModel)mainWindow.DataContext!;

            UpdateCheckResult result;
            try
            {
                result = await checker.CheckForUpdatesAsync();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Version check failed; skipping update check");
                return;
            }

            if (result.Status == UpdateStatus.UpToDate)
                return;

            var isMandatory = result.Status == UpdateStatus.MandatoryUpdate;
            var xplaneAdapter = _serviceProvider.GetService<IXplaneAdapter>();
            var overlay = mainVm.UpdateAvailableOverlay;

            // Keep the hot-reload hint current while the dialog is shown.
            var hotReloadHintTimer = new DispatcherTimer(
                TimeSpan.FromSeconds(1),
                DispatcherPriority.Background,
                (_, _) => overlay.PluginHotReloadAvailable = xplaneAdapter.PluginReload?.IsSupported == true);
            hotReloadHintTimer.Start();
            UpdateDialogResult dialogResult;
            try
            {
                dialogResult = await overlay.ShowAsync(
                    result.ChannelInfo,
                    isMandatory: isMandatory,
                    channel: miretroConfig.ReleaseChannel,
                    pluginHotReloadAvailable: xplaneAdapter.PluginReload?.IsSupported == true);
            }
            finally
            {
                hotReloadHintTimer.Stop();
            }

            if (dialogResult == UpdateDialogResult.RemindLater)
                return;

            if (dialogResult == UpdateDialogResult.Quit)
            {
                desktop.Shutdown();
                return;
            }

            // RestartNow: show the in-overlay Downloading state, then hand off
            // to the updater. No further input is awaited — the overlay stays
            // up until the process exits.
            overlay.StartDownloading();

            try
            {
                // On success the process shuts down right after launching the updater. On failure
                // the overlay is hidden and the app keeps running after the error dialog.
                await executor.DownloadAndLaunchAsync(result.ChannelInfo, xplaneAdapter.PluginReload);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to launch updater");
                overlay.HideOverlay();
                await MessageBox.ShowDialog(
                    mainWindow,
                    $"Failed to launch the updater:\n{ex.Message}",
                    MessageBoxButton.Ok,
                    "Update Error");
                return;
            }

            desktop.Shutdown();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unexpected error during version check");
        }
    }

    /// <summary>
    /// Publishes a status message for the startup window, then awaits the type code download. It is
    /// skipped when the service container has not been created.
    /// </summary>
    private async Task UpdateAircraftTypes()
    {
        EventBus.Instance.Publish(new StartupStatusChanged(
            "Updating aircraft type database..."));

        if (_serviceProvider != null)
        {
            var typeCodesDb = _serviceProvider.GetService<ITypeCodesDatabase>();
            await typeCodesDb.DownloadTypeCodes();
        }
    }

    private void OnExit(object sender, ControlledApplicationLifetimeExitEventArgs e)
    {
        //Remove the planes from X-Plane
        var xplaneAdapter = _serviceProvider?.GetService<IXplaneAdapter>();
        xplaneAdapter?.RemoveAllPlanes();
        //Remove nearby radios
        xplaneAdapter?.ClearNearbyAtc();
        // Raise SessionEnded before we dispose the DI container;
        // subscribers must not see SessionEnded after container teardown.
        _serviceProvider?
            .GetService<PluginBroker>()
            .RaiseSessionEnded();
        //Dispose of the locator (will dispose all services etc as well)
        _serviceProvider?.Dispose();
    }

    /// <summary>
    /// File output keeps one file per day, at most 7 files, each capped at 1 * 1024 * 1024 * 1024
    /// bytes (1 GiB). Errors are also forwarded to ErrorToEventSink. With "--debug", trace output
    /// is added and the minimum level is set to Debug.
    /// </summary>
    private void SetupLogging(bool debugMode)
    {
        var logPath = Path.Combine(PathProvider.LogsFolderPath, "Log.txt");

        var logger = new LoggerConfiguration()
            .WriteTo.File(
                logPath,
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 7,
                fileSizeLimitBytes: 1 * 1024 * 1024 * 1024,
                restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}")
            .WriteTo.ErrorToEventSink(
                _serviceProvider?.GetService<ErrorToEventSink>()
                ?? throw new InvalidOperationException());

        if (debugMode)
        {
            logger = logger
                .WriteTo.Trace(
                    restrictedToMinimumLevel: Serilog.Events.LogEventLevel.Verbose,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] {Message}{NewLine}{Exception}")
                .MinimumLevel.Debug();
        }

        Log.Logger = logger.CreateLogger();
    }

    /// <summary>
    /// The error dialog is started but not awaited, so this returns as soon as the error is logged.
    /// </summary>
    private void HandleError(
        Exception exception,
        string context,
        bool fatal)
    {
        Log.Error(exception, context);
        ShowErrorAsync(exception.Message, fatal);
    }

    /// <summary>
    /// Calls from other threads re-enter on the UI thread through a synchronous Invoke. The dialog
    /// is owned by the main window if it is visible, otherwise by the first active visible window.
    /// With an owner, the app shuts down only when fatal is set. Without an owner, or without a
    /// desktop lifetime, the app always shuts down after the message.
    /// </summary>
    private static async void ShowErrorAsync(string error, bool fatal = false)
    {
        try
        {
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Invoke(() => ShowErrorAsync(error, fatal));
                return;
            }

            if (Current?.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                var candidates = desktop.Windows;
                var mainWindow = desktop.MainWindow;

                var ownerWindow =
                    (mainWindow is { IsVisible: true } ? mainWindow : null) ??
                    candidates.FirstOrDefault(x => x is { IsActive: true, IsVisible: true });

                if (ownerWindow != null)
                {
                    await MessageBox.ShowDialog(
                        ownerWindow,
                        "An error has occured. Please refer to the log file for details." +
                        $"\n\n{error}",
                        MessageBoxButton.Ok,
                        "MIRETRO ERROR");

                    if (fatal)
                        Shutdown();
                }
                else
                {
                    await MessageBox.Show(
                        "An error has occured. Please refer to the log file for details.\n\n" + error,
                        MessageBoxButton.Ok,
                        "MIRETRO ERROR");

                    Shutdown();
                }
            }
            else
            {
                await MessageBox.Show(
                    "An error has occured. Please refer to the log file for details.\n\n" + error,
                    MessageBoxButton.Ok,
                    "MIRETRO ERROR");

                Shutdown();
            }
        }
        catch (Exception exception)
        {
            // Anything thrown while showing the dialog is only logged, because this async void
            // method has no caller to receive it.
            Log.Fatal(exception, "ShowErrorAsync Fatal Exception");
        }
    }

    /// <summary>
    /// Does nothing without a desktop lifetime. Otherwise shutdown runs on the UI thread, directly
    /// or through Invoke.
    /// </summary>
    private static void Shutdown()
    {
        var lifetime = Current?.ApplicationLifetime;

        if (lifetime is not IClassicDesktopStyleApplicationLifetime desktop)
        {
            return;
        }

        if (Dispatcher.UIThread.CheckAccess())
        {
            desktop.Shutdown();
            return;
        }

        Dispatcher.UIThread.Invoke(() => desktop.Shutdown());
    }

    private static bool IsAlreadyRunning()
    {
        // The initial ownership request reports through isNewInstance whether this process created
        // the named mutex. Ownership is released right away, but the handle stays open in
        // s_singleInstanceMutex, so the name keeps existing for later launches.
        s_singleInstanceMutex = new Mutex(
            true,
            "Global\\{7BEA865B-69E1-4DE8-A67F-E3499403C47E}",
            out var isNewInstance);
        if (isNewInstance)
        {
            s_singleInstanceMutex.ReleaseMutex();
        }

        return !isNewInstance;
    }

    /// <summary>
    /// Matches the exception by type name and message text, so no reference to the type that
    /// defines it is needed.
    /// </summary>
    private static bool IsIgnoredDBusException(Exception ex)
    {
        return ex.GetType().Name == "DBusException"
               && ex.Message.Contains(
                   "org.freedesktop.DBus.Error.ServiceUnknown",
                   StringComparison.Ordinal);
    }

    private void UIThread_UnhandledException(
        object sender,
        DispatcherUnhandledExceptionEventArgs e)
    {
        // Exceptions already handled elsewhere are left alone. The finally block marks every other
        // one as handled, even if logging or the dialog call throws.
        if (e.Handled)
        {
            return;
        }

        try
        {
            Log.Error(e.Exception, "UIThread_UnhandledException");
            ShowErrorAsync(e.Exception.Message);
        }
        finally
        {
            e.Handled = true;
        }
    }

    private void OnUnobservedTaskException(
        object sender,
        UnobservedTaskExceptionEventArgs e)
    {
        // Skips exceptions already observed. Otherwise the first inner exception of the aggregate
        // is reported when present. The matched D-Bus error is marked observed without being
        // logged or shown.
        if (e.Observed || e.Exception is null)
        {
            return;
        }

        try
        {
            var ex = e.Exception.InnerException ?? e.Exception;

            if (IsIgnoredDBusException(ex))
            {
                e.SetObserved();
                return;
            }

            Log.Error(ex, "OnUnobservedTaskException");
            ShowErrorAsync(ex.Message);
            e.SetObserved();
        }
        catch (Exception exception)
        {
            Log.Error(
                exception,
                "Failed to show UnobservedTaskException notification.");
        }
    }

    private void OnUnhandledException(
        object sender,
        UnhandledExceptionEventArgs e)
    {
        // Non-Exception objects are ignored. For real exceptions the fatal log entry is written
        // before the dialog is attempted.
        if (e.ExceptionObject is not Exception exception)
        {
            return;
        }

        Log.Fatal(
            exception,
            "Unhandled {Type}: {Message}",
            exception.GetType().Name,
            exception.Message);

        ShowErrorAsync(exception.Message);
    }
}
