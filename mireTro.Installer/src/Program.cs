using System.Diagnostics.CodeAnalysis;
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Logging;
using mireTro.Installer.ViewModels;
using mireTro.Installer.Views;

namespace mireTro.Installer;

internal static class Program
{
    // Initialization code. Don't use any Avalonia, third-party APIs or any
    // SynchronizationContext-reliant code before AppMain is called: things aren't initialized
    // yet and stuff might break.
    [STAThread]
    public static void Main(string[] args)
    {
        // Installs a plain SynchronizationContext before Avalonia starts, so awaits during startup
        // have a context to resume on.
        System.Threading.SynchronizationContext.SetSynchronizationContext(new());
        // OnExplicitShutdown keeps the app running after windows close; it exits only when
        // shutdown is requested in code.
        BuildAvaloniaApp().StartWithClassicDesktopLifetime(args, ShutdownMode.OnExplicitShutdown);
    }

    // Avalonia configuration, don't remove; also used by visual designer.
    private static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>()
            .UsePlatformDetect()
            .With(new Win32PlatformOptions
            {
                RenderingMode = new[] { Win32RenderingMode.Software }
            })
            .LogToTrace(LogEventLevel.Warning);
}
