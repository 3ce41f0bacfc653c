/*
 * Starts the Avalonia application. It hooks the process, task and UI-thread exception events,
 * loads the XAML and code-built themes, then parses command-line switches, prepares the app data
 * folder, sets up Serilog file logging and opens one of four windows: uninstaller, updater, CSL
 * installer or installer. A named global mutex makes a second launch shut down at once. Startup
 * failures and the three exception hooks log the error and pass it to ShowErrorAsync, which moves
 * to the UI thread, shows a message box and may shut the desktop lifetime down.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Serilog;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.Io;
using mireTro.Installer.Views.Installer;
using mireTro.Installer.Views.Uninstaller;
using mireTro.Installer.Views.Updater;
using mireTro.Installer.Views.CslInstaller;

namespace mireTro.Installer;

public class App : Application
{
    /// <summary>
    /// Held in a static field so the mutex handle stays referenced after IsAlreadyRunning returns;
    /// a named mutex lasts as long as some process keeps a handle open.
    /// </summary>
    private static Mutex? s_singleInstanceMutex;

    public override void Initialize()
    {
        // Registered before the XAML load, so an exception that escapes the rest of startup still
        // reaches these handlers.
        AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;
        TaskScheduler.UnobservedTaskException += OnUnobservedTaskException;
        Dispatcher.UIThread.UnhandledException += UIThread_UnhandledException;
        AvaloniaXamlLoader.Load(this);
        // The Blue, CheckBox and DarkTextBox themes are built in code (Ui/Themes).
        Ui.Themes.CompiledThemes.AddThemes(Resources);
    }

    public override void OnFrameworkInitializationCompleted()
    {
        try
        {
            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                // The dictionary is case-insensitive, but the mode switches below are matched with
                // Contains on the raw arguments, which is case-sensitive. For example, "--update
                // --app-path C:\x" parses to {"--update": "", "--app-path": "C:\x"}.
                var parsedArguments = desktop.Args?.Length > 0
                    ? ParseArguments(desktop.Args)
                    : new Dictionary<string, string>();
                var uninstallMode = desktop.Args?.Contains("--uninstall") == true;
                // Null when the switch is absent, so the windows can tell "not given" apart from
                // an explicit false.
                var removeLegacyOverride = ParseBooleanArgument(parsedArguments, "--remove-legacy");
                parsedArguments.TryGetValue("--app-path", out var appArgument);
                parsedArguments.TryGetValue("--plugin-endpoint", out var pluginEndpoint);
                // Points the CSL step's sign-in and model-set requests at another host (README).
                if (parsedArguments.TryGetValue("--services-url", out var servicesUrl))
                    ViewModels.Installer.Steps.StepSix_CslViewModel.ServicesUrl = servicesUrl;

                // Resolved before the single-instance check, although it is only used once that
                // check passes.
                var appDataPath = ResolveAppDataPath(desktop.Args ?? Array.Empty<string>(), appArgument);

                // Single instance check
                if (IsAlreadyRunning())
                {
                    // Returning here skips base.OnFrameworkInitializationCompleted and leaves
                    // MainWindow unset; the shutdown is only posted, so it runs after this method
                    // ends.
                    Shutdown();
                    return;
                }

                // Uninstall mode never creates the folder, and its log goes to the temp directory
                // instead.
                if (!uninstallMode && !Directory.Exists(appDataPath))
                {
                    try
                    {
                        Directory.CreateDirectory(appDataPath);
                    }
                    catch (Exception ex)
                    {
                        // Logging is not configured yet at this point, so Log.Error goes to
                        // Serilog's default logger, which is silent; only the message box reports
                        // this failure.
                        HandleError(ex, "Failed to create app data directory", true);
                        return;
                    }
                }

                // Set before logging and the windows are set up.
                PathProvider.SetAppDataPath(appDataPath);

                SetupLogging(uninstallMode);

                // Precedence: --uninstall beats --update, which beats --csl; any other arguments,
                // or none, open the installer.
                if (desktop.Args?.Length > 0)
                {
                    if (desktop.Args.Contains("--uninstall"))
                    {
                        desktop.MainWindow = new UninstallerWindow();
                    }
                    else if (desktop.Args.Contains("--update"))
                    {
                        // A bare "--app-path", or one followed directly by another switch, parses
                        // to an empty string and fails here as well.
                        if (string.IsNullOrWhiteSpace(appArgument))
                        {
                            HandleError(new ArgumentException("--app-path is required for update mode"),
                                "Invalid Arguments", true);
                            return;
                        }

                        desktop.MainWindow = new UpdateWindow(appArgument, removeLegacyOverride, pluginEndpoint);
                    }
                    else if (desktop.Args.Contains("--csl"))
                    {
                        desktop.MainWindow = new CslInstallerWindow();
                    }
                    else
                    {
                        desktop.MainWindow = new InstallerWindow(removeLegacyOverride);
                    }
                }
                else
                {
                    desktop.MainWindow = new InstallerWindow(removeLegacyOverride);
                }
            }

            base.OnFrameworkInitializationCompleted();
        }
        catch (Exception ex)
        {
            HandleError(ex, "Unhandled Exception", true);
        }
    }

    private static bool IsAlreadyRunning()
    {
        // initiallyOwned is true, so createdNew tells whether this process made the mutex. The
        // Global\ prefix makes the name visible across sessions on Windows.
        s_singleInstanceMutex = new Mutex(true, @"Global\{D4B0C4E7-BCCF-4DA3-8993-0EB4F3B7D844}", out var createdNew);

        if (createdNew)
        {
            // Ownership is released at once while the handle stays open, so the name keeps
            // existing and later launches get createdNew false.
            s_singleInstanceMutex.ReleaseMutex();
        }

        return !createdNew;
    }

    /// <summary>
    /// A token starting with "--" becomes a key, and the next token becomes its value unless it is
    /// itself a switch. Loose tokens that follow no switch are skipped, and a repeated key keeps
    /// its last value. For example, ["--app-path", "/opt/x", "--remove-legacy"] gives
    /// {"--app-path": "/opt/x", "--remove-legacy": ""}.
    /// </summary>
    private static Dictionary<string, string> ParseArguments(string[] args)
    {
        var parsedArgs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        for (var i = 0; i < args.Length; i++)
        {
            if (!args[i].StartsWith("--"))
            {
                continue;
            }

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
    /// Absent returns null, a bare switch returns true, "true" or "false" (any case) returns that
    /// value, and anything else returns true.
    /// </summary>
    private static bool? ParseBooleanArgument(IReadOnlyDictionary<string, string> parsedArgs, string key)
    {
        if (!parsedArgs.TryGetValue(key, out var value))
        {
            return null;
        }

        if (string.IsNullOrWhiteSpace(value))
        {
            return true;
        }

        if (bool.TryParse(value, out var parsedValue))
        {
            return parsedValue;
        }

        // For example, "--remove-legacy 0" fails bool.TryParse and lands here as true.
        return true;
    }

    /// <summary>
    /// Update takes the path from --app-path and uninstall from this executable's own location,
    /// or from --app-path where no uninstaller copy sits in the folder (Linux); anything else
    /// uses the default.
    /// </summary>
    private static string ResolveAppDataPath(string[] args, string? appPath)
    {
        // --update without a usable --app-path falls through, to the uninstall branch if
        // --uninstall is also present, otherwise to the default path.
        if (args.Contains("--update") && !string.IsNullOrWhiteSpace(appPath))
        {
            return PathProvider.ResolveWindowsAppDataPath(appPath);
        }

        if (args.Contains("--uninstall"))
        {
            return PathProvider.ResolveWindowsAppDataPath(
                string.IsNullOrWhiteSpace(appPath) ? Environment.ProcessPath : appPath);
        }

        return PathProvider.GetDefaultAppDataPath();
    }

    private static void Shutdown()
    {
        // Returns without action when no classic desktop lifetime exists.
        if (Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop)
            return;

        // Posted so the shutdown runs on the UI thread whichever thread calls this.
        Dispatcher.UIThread.Post(() => desktop.Shutdown());
    }

    /// <summary>
    /// async void, so callers cannot await it; every exception inside is caught and logged as fatal
    /// rather than rethrown.
    /// </summary>
    private static async void ShowErrorAsync(string error, bool fatal = false)
    {
        try
        {
            if (!Dispatcher.UIThread.CheckAccess())
            {
                // Invoke blocks until the lambda returns, and the re-entered call returns at its
                // first await, so the calling thread does not wait for the dialog to close.
                Dispatcher.UIThread.Invoke(() => ShowErrorAsync(error, fatal));
                return;
            }

            if (Application.Current?.ApplicationLifetime is
                IClassicDesktopStyleApplicationLifetime
                desktop)
            {
                // The active, visible window becomes the dialog owner.
                var window = desktop.Windows
                    .FirstOrDefault(x => x is { IsActive: true, IsVisible: true });

                if (window is not null)
                {
                    await MessageBox.ShowDialog(window,
                        $"An error has occured. Please refer to the log file for details.\n\n{error}",
                        MessageBoxButton.Ok, "NOTICE");

                    // Only the owned-dialog path checks fatal; both paths without an owner window
                    // shut down after the message whatever the flag.
                    if (fatal)
                    {
                        Shutdown();
                    }
                }
                else
                {
                    await MessageBox.Show(
                        $"An error has occured. Please refer to the log file for details.\n\n{error}",
                        MessageBoxButton.Ok, "NOTICE");
                    Shutdown();
                }
            }
            else
            {
                await MessageBox.Show(
                    $"An error has occured. Please refer to the log file for details.\n\n{error}",
                    MessageBoxButton.Ok, "NOTICE");
                Shutdown();
            }
        }
        catch (Exception e)
        {
            Log.Fatal(e, "ShowErrorAsync Fatal Exception");
        }
    }

    private void SetupLogging(bool isUninstallMode)
    {
        // In uninstall mode the app data folder is never created, so the log is written to the
        // temp directory.
        var logPath = isUninstallMode
            ? Path.Combine(Path.GetTempPath(), "mireTro-Uninstaller-Log.txt")
            : Path.Combine(PathProvider.LogsFolderPath, "Installer-Log.txt");

        // Serilog's daily rolling inserts the date into the file name and keeps the last seven
        // files.
        Log.Logger = new LoggerConfiguration()
            .WriteTo.File(logPath,
                outputTemplate:
                "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                rollingInterval: RollingInterval.Day,
                retainedFileCountLimit: 7)
            .CreateLogger();
    }

    private void OnUnhandledException(object? sender, UnhandledExceptionEventArgs e)
    {
        // ExceptionObject is typed object and may not be an Exception; such reports are dropped
        // without logging.
        if (e.ExceptionObject is not Exception exception)
        {
            return;
        }

        Log.Fatal(exception, "Unhandled {Type}: {Message}", exception.GetType().Name, exception.Message);
        // Passed as non-fatal, yet ShowErrorAsync still shuts down when no window is active and
        // visible.
        ShowErrorAsync(exception.Message);
    }

    private void UIThread_UnhandledException(object? sender, DispatcherUnhandledExceptionEventArgs e)
    {
        // Exceptions that another handler already marked as handled are left alone.
        if (e.Handled)
        {
            return;
        }

        try
        {
            Log.Error(e.Exception, nameof(UIThread_UnhandledException));
            ShowErrorAsync(e.Exception.Message);
        }
        finally
        {
            // In finally, so the exception counts as handled even if logging or showing it throws.
            e.Handled = true;
        }
    }

    private void OnUnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        if (e.Observed || e.Exception is not { } exception)
        {
            return;
        }

        try
        {
            // The task exception is an AggregateException; only its first inner exception is
            // checked and reported.
            var actualException = exception.InnerException ?? exception;
            if (IsIgnoredDBusException(actualException))
            {
                // Marked observed so the matched exception is neither logged nor shown.
                e.SetObserved();
                return;
            }

            Log.Error(actualException, nameof(OnUnobservedTaskException));
            ShowErrorAsync(actualException.Message);
            e.SetObserved();
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Failed to show UnobservedTaskException notification.");
        }
    }

    private static bool IsIgnoredDBusException(Exception ex)
    {
        // Matched by type name and message text, so this file needs no reference to the assembly
        // that declares the type.
        return ex.GetType().Name == "DBusException" &&
               ex.Message.Contains("org.freedesktop.DBus.Error.ServiceUnknown", StringComparison.Ordinal);
    }

    private void HandleError(Exception exception, string context, bool fatal)
    {
        Log.Error(exception, context);
        // Shutdown after the message depends on fatal only when an active, visible window exists
        // to own the dialog.
        ShowErrorAsync(exception.Message, fatal);
    }
}
