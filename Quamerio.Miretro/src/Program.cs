/*
 * Starts Avalonia with the App class on the classic desktop lifetime using explicit shutdown, so
 * closing windows does not end the process; App ends it by calling Shutdown.
 */
using System;
using System.Threading;
using Avalonia;
using Avalonia.Controls;

namespace Quamerio.Miretro
{
    internal static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            BuildAvaloniaApp()
            .StartWithClassicDesktopLifetime(args, ShutdownMode.OnExplicitShutdown);
        }

        // Avalonia configuration, don't remove; also used by visual designer.
        private static AppBuilder BuildAvaloniaApp()
            => AppBuilder.Configure<App>()
                .UsePlatformDetect()
                .LogToTrace();
    }
}
