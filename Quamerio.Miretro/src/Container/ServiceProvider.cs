/*
 * Declares the application's dependency-injection container for the Jab source generator, which
 * writes the resolution code for this partial class at compile time from the attributes. Core
 * services such as configuration, networking, voice, sound, weather, updates and plugins are
 * singletons, so each is created once per container and shared by everything that depends on it.
 * Windows, views and their view models are transient, giving a fresh instance on every resolve.
 * Factory members hand the container itself to the window and tab view-model factories and build
 * the logger factory on top of Serilog.
 */
using Jab;
using Microsoft.Extensions.Logging;
using Serilog;
using Quamerio.Network;
using Quamerio.Miretro.CommandProcessing;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Container.Factory;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Logging;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Networking.Aip;
using Quamerio.Miretro.Networking.Aircraft;
using Quamerio.Miretro.Networking.TypeCodes;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Ui;
using Quamerio.Miretro.Ui.Connect;
using Quamerio.Miretro.Ui.Factories;
using Quamerio.Miretro.Ui.ControllerList;
using Quamerio.Miretro.Ui.MessagesArea;
using Quamerio.Miretro.Ui.RadioPanel;
using Quamerio.Miretro.Ui.Services;
using Quamerio.Miretro.Ui.Startup;
using Quamerio.Miretro.Ui.ViewModels;
using Quamerio.Miretro.Ui.Views;
using Quamerio.Miretro.Weather;
using Quamerio.Miretro.Sounds;
using Quamerio.Miretro.PluginSdk;
using Quamerio.Miretro.Updates;
using Quamerio.Miretro.Voice;

namespace Quamerio.Miretro.Container
{
    // A pair of types maps the requested type to the class Jab constructs, and a single type
    // registers that concrete class as itself. Factory names a member of this class that produces
    // the instance in place of a constructor call.
    [ServiceProvider]
    [Singleton(typeof(ILoggerFactory), Factory = nameof(CreateLoggerFactory))]
    [Singleton(typeof(IMiretroConfig), typeof(MiretroConfig))]
    [Singleton(typeof(IDownloader), typeof(Downloader))]
    [Singleton(typeof(IAuthTokenManager), typeof(AuthTokenManager))]
    [Singleton(typeof(IClientAuth), typeof(ClientAuth))]
    [Singleton(typeof(ISoundManager), typeof(SoundManager))]
    [Singleton(typeof(IMetarRepository), typeof(MetarRepository))]
    [Singleton(typeof(IXplaneAdapter), typeof(XplaneAdapter))]
    [Singleton(typeof(INetworkManager), typeof(NetworkManager))]
    [Singleton(typeof(IVoiceManager), typeof(VoiceManager))]
    [Singleton(typeof(IUserAircraftManager), typeof(UserAircraftManager))]
    [Singleton(typeof(INetworkAircraftManager), typeof(NetworkAircraftManager))]
    [Singleton(typeof(ICtafHandler), typeof(CtafHandler))]
    [Singleton(typeof(ITypeCodesDatabase), typeof(TypeCodesDatabase))]
    [Singleton(typeof(IDotCommandProcessor), typeof(DotCommandProcessor))]
    [Singleton(typeof(IWindowLocationService), typeof(WindowLocationService))]
    [Singleton(typeof(IAppConfigurationProvider), typeof(AppConfigurationProvider))]
    [Singleton(typeof(IVersionChecker), typeof(VersionChecker))]
    [Singleton(typeof(IUpdateExecutor), typeof(UpdateExecutor))]
    [Singleton(typeof(ErrorToEventSink))]
    [Singleton(typeof(PluginBroker))]
    [Singleton(typeof(IPluginManager), typeof(PluginManager))]
    [Transient(typeof(IWindowFactory), Factory = nameof(WindowFactory))]
    [Transient(typeof(ITabViewModelFactory), Factory = nameof(TabViewModelFactory))]

    [Transient(typeof(StartupWindow))]
    [Transient(typeof(MainWindow))]
    [Transient(typeof(SettingsWindow))]
    [Transient(typeof(MessagesAreaContent))]
    [Transient(typeof(ControllerListView))]
    [Transient(typeof(RadioPanel))]

    [Transient(typeof(StartupWindowViewModel))]
    [Transient(typeof(MainWindowViewModel))]
    [Transient(typeof(SettingsWindowViewModel))]
    [Transient(typeof(ConnectDialogViewModel))]
    [Transient(typeof(MessagesAreaViewModel))]
    [Transient(typeof(ControllerListViewModel))]
    [Transient(typeof(RadioPanelViewModel))]
    [Singleton(typeof(IChatSessionRegistry), typeof(ChatSessionRegistry))]
    internal sealed partial class ServiceProvider
    {
        /// <summary>
        /// Passes this container to the factory so it can resolve windows later. Because the
        /// registration is transient, each request builds a new factory over the same container.
        /// </summary>
        public IWindowFactory WindowFactory() => new WindowFactory(this);

        public ITabViewModelFactory TabViewModelFactory() => new TabViewModelFactory(this);

        /// <summary>
        /// Serilog's static Log.Logger is read when this singleton is first resolved, so it should
        /// be configured before then. The true argument makes disposing the factory also dispose
        /// that Serilog logger.
        /// </summary>
        private static ILoggerFactory CreateLoggerFactory() => LoggerFactory.Create(builder => builder.AddSerilog(Log.Logger, true));
    }
}
