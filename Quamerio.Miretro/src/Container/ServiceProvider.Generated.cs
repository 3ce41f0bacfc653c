/*
 * Resolves the client's services by type: GetService<T> finds the matching IServiceProvider<T>
 * getter on this class, and that getter builds its instance by resolving each constructor argument
 * through GetService in turn. Singletons are cached one per field and built lazily on first
 * request, so a whole object graph is created on demand from whichever object is asked for first.
 * Windows, view models and factories are built anew on every request. Every disposable instance
 * made either way goes into one list, which Dispose empties and disposes in reverse order of
 * creation.
 */
using System.Diagnostics;
using Jab;
using Microsoft.Extensions.Logging;
using Quamerio.Miretro.CommandProcessing;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Logging;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Networking.Aircraft;
using Quamerio.Miretro.Networking.TypeCodes;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.PluginSdk;
using Quamerio.Miretro.Sounds;
using Quamerio.Miretro.Ui;
using Quamerio.Miretro.Ui.Connect;
using Quamerio.Miretro.Ui.ControllerList;
using Quamerio.Miretro.Ui.Factories;
using Quamerio.Miretro.Ui.MessagesArea;
using Quamerio.Miretro.Ui.RadioPanel;
using Quamerio.Miretro.Ui.Services;
using Quamerio.Miretro.Ui.Startup;
using Quamerio.Miretro.Ui.ViewModels;
using Quamerio.Miretro.Ui.Views;
using Quamerio.Miretro.Updates;
using Quamerio.Miretro.Voice;
using Quamerio.Miretro.Weather;

namespace Quamerio.Miretro.Container
{
    // The resolution code Jab would generate from the attributes in ServiceProvider.cs, written by
    // hand because the generator is not available. Each registration adds its interface, and a
    // field plus getter for a singleton; every disposable it creates is disposed with the container.
    partial class ServiceProvider : IDisposable,
        IServiceProvider<ILoggerFactory>,
        IServiceProvider<IMiretroConfig>,
        IServiceProvider<IDownloader>,
        IServiceProvider<IAuthTokenManager>,
        IServiceProvider<IClientAuth>,
        IServiceProvider<ISoundManager>,
        IServiceProvider<IMetarRepository>,
        IServiceProvider<IXplaneAdapter>,
        IServiceProvider<INetworkManager>,
        IServiceProvider<IVoiceManager>,
        IServiceProvider<IUserAircraftManager>,
        IServiceProvider<INetworkAircraftManager>,
        IServiceProvider<ICtafHandler>,
        IServiceProvider<IDotCommandProcessor>,
        IServiceProvider<ITypeCodesDatabase>,
        IServiceProvider<IWindowLocationService>,
        IServiceProvider<IAppConfigurationProvider>,
        IServiceProvider<IVersionChecker>,
        IServiceProvider<IUpdateExecutor>,
        IServiceProvider<ErrorToEventSink>,
        IServiceProvider<PluginBroker>,
        IServiceProvider<IPluginManager>,
        IServiceProvider<IWindowFactory>,
        IServiceProvider<ITabViewModelFactory>,
        IServiceProvider<StartupWindow>,
        IServiceProvider<MainWindow>,
        IServiceProvider<SettingsWindow>,
        IServiceProvider<MessagesAreaContent>,
        IServiceProvider<ControllerListView>,
        IServiceProvider<RadioPanel>,
        IServiceProvider<StartupWindowViewModel>,
        IServiceProvider<MainWindowViewModel>,
        IServiceProvider<SettingsWindowViewModel>,
        IServiceProvider<ConnectDialogViewModel>,
        IServiceProvider<MessagesAreaViewModel>,
        IServiceProvider<ControllerListViewModel>,
        IServiceProvider<RadioPanelViewModel>,
        IServiceProvider<IChatSessionRegistry>
    {
        // Each cache field is typed by the concrete class it holds and named after the service it
        // answers; null means not yet built.
        private ILoggerFactory? _ILoggerFactory;
        // One MiretroConfig is shared by every consumer, and its LoadConfig copies the file's
        // values onto this same object, so services built before loading still see the loaded
        // values when they read them later.
        private MiretroConfig? _IMiretroConfig;
        private Downloader? _IDownloader;
        private AuthTokenManager? _IAuthTokenManager;
        private ClientAuth? _IClientAuth;
        private SoundManager? _ISoundManager;
        private MetarRepository? _IMetarRepository;
        private XplaneAdapter? _IXplaneAdapter;
        private NetworkManager? _INetworkManager;
        private VoiceManager? _IVoiceManager;
        private UserAircraftManager? _IUserAircraftManager;
        private NetworkAircraftManager? _INetworkAircraftManager;
        private CtafHandler? _ICtafHandler;
        private DotCommandProcessor? _IDotCommandProcessor;
        private TypeCodesDatabase? _ITypeCodesDatabase;
        private WindowLocationService? _IWindowLocationService;
        // Many services take this provider in their constructors; building them does not load it,
        // and its URL properties throw InvalidOperationException until Initialize has completed.
        private AppConfigurationProvider? _IAppConfigurationProvider;
        private VersionChecker? _IVersionChecker;
        private UpdateExecutor? _IUpdateExecutor;
        private ErrorToEventSink? _ErrorToEventSink;
        private PluginBroker? _PluginBroker;
        private PluginManager? _IPluginManager;
        private ChatSessionRegistry? _IChatSessionRegistry;
        // Null until the first disposable is recorded, and set back to null by Dispose.
        private List<object>? _disposables;

        // ILoggerFactory extends IDisposable, so the factory from CreateLoggerFactory is always
        // recorded and disposed with the container.
        ILoggerFactory IServiceProvider<ILoggerFactory>.GetService() =>
            Singleton(ref _ILoggerFactory, CreateLoggerFactory);

        IMiretroConfig IServiceProvider<IMiretroConfig>.GetService() =>
            Singleton(ref _IMiretroConfig, () => new MiretroConfig());

        IDownloader IServiceProvider<IDownloader>.GetService() =>
            Singleton(ref _IDownloader, () => new Downloader());

        IAuthTokenManager IServiceProvider<IAuthTokenManager>.GetService() =>
            Singleton(ref _IAuthTokenManager, () => new AuthTokenManager(GetService<IAppConfigurationProvider>(), GetService<IMiretroConfig>()));

        IClientAuth IServiceProvider<IClientAuth>.GetService() =>
            Singleton(ref _IClientAuth, () => new ClientAuth());

        ISoundManager IServiceProvider<ISoundManager>.GetService() =>
            Singleton(ref _ISoundManager, () => new SoundManager(GetService<IMiretroConfig>()));

        IMetarRepository IServiceProvider<IMetarRepository>.GetService() =>
            Singleton(ref _IMetarRepository, () => new MetarRepository(GetService<IAppConfigurationProvider>(), GetService<IDownloader>()));

        IXplaneAdapter IServiceProvider<IXplaneAdapter>.GetService() =>
            Singleton(ref _IXplaneAdapter, () => new XplaneAdapter(GetService<IMiretroConfig>()));

        // Arguments are resolved left to right before the constructor runs, so on first request
        // the provider, config, token manager and client auth singletons are created first and,
        // where disposable, recorded ahead of NetworkManager.
        INetworkManager IServiceProvider<INetworkManager>.GetService() =>
            Singleton(ref _INetworkManager, () => new NetworkManager(GetService<IAppConfigurationProvider>(), GetService<IMiretroConfig>(),
                GetService<IAuthTokenManager>(), GetService<IClientAuth>()));

        // Requesting the voice manager first also builds NetworkManager and XplaneAdapter, because
        // each dependency is built the moment it is asked for.
        IVoiceManager IServiceProvider<IVoiceManager>.GetService() =>
            Singleton(ref _IVoiceManager, () => new VoiceManager(GetService<IMiretroConfig>(), GetService<INetworkManager>(), GetService<IXplaneAdapter>(),
                GetService<ILoggerFactory>(), GetService<IAppConfigurationProvider>()));

        IUserAircraftManager IServiceProvider<IUserAircraftManager>.GetService() =>
            Singleton(ref _IUserAircraftManager, () => new UserAircraftManager());

        INetworkAircraftManager IServiceProvider<INetworkAircraftManager>.GetService() =>
            Singleton(ref _INetworkAircraftManager, () => new NetworkAircraftManager(GetService<IXplaneAdapter>()));

        ICtafHandler IServiceProvider<ICtafHandler>.GetService() =>
            Singleton(ref _ICtafHandler, () => new CtafHandler());

        IDotCommandProcessor IServiceProvider<IDotCommandProcessor>.GetService() =>
            Singleton(ref _IDotCommandProcessor, () => new DotCommandProcessor(GetService<INetworkManager>(), GetService<IMetarRepository>(), GetService<IXplaneAdapter>()));

        ITypeCodesDatabase IServiceProvider<ITypeCodesDatabase>.GetService() =>
            Singleton(ref _ITypeCodesDatabase, () => new TypeCodesDatabase(GetService<IAppConfigurationProvider>(), GetService<IDownloader>()));

        IWindowLocationService IServiceProvider<IWindowLocationService>.GetService() =>
            Singleton(ref _IWindowLocationService, () => new WindowLocationService(GetService<IMiretroConfig>()));

        IAppConfigurationProvider IServiceProvider<IAppConfigurationProvider>.GetService() =>
            Singleton(ref _IAppConfigurationProvider, () => new AppConfigurationProvider(GetService<IDownloader>()));

        IVersionChecker IServiceProvider<IVersionChecker>.GetService() =>
            Singleton(ref _IVersionChecker, () => new VersionChecker(GetService<IAppConfigurationProvider>(), GetService<IMiretroConfig>(), GetService<IDownloader>()));

        IUpdateExecutor IServiceProvider<IUpdateExecutor>.GetService() =>
            Singleton(ref _IUpdateExecutor, () => new UpdateExecutor(GetService<IDownloader>(), GetService<IAppConfigurationProvider>(), GetService<IMiretroConfig>()));

        ErrorToEventSink IServiceProvider<ErrorToEventSink>.GetService() =>
            Singleton(ref _ErrorToEventSink, () => new ErrorToEventSink());

        // Registered by its concrete type, so only GetService<PluginBroker>() resolves it;
        // PluginManager receives this same instance.
        PluginBroker IServiceProvider<PluginBroker>.GetService() =>
            Singleton(ref _PluginBroker, () => new PluginBroker(GetService<INetworkManager>(), GetService<IVoiceManager>(), GetService<IMetarRepository>(),
                GetService<IMiretroConfig>(), GetService<INetworkAircraftManager>(), GetService<IXplaneAdapter>()));

        IPluginManager IServiceProvider<IPluginManager>.GetService() =>
            Singleton(ref _IPluginManager, () => new PluginManager(GetService<PluginBroker>()));

        // Each request calls WindowFactory() again, so every consumer gets its own factory
        // instance; Transient records it only when it is disposable.
        IWindowFactory IServiceProvider<IWindowFactory>.GetService() => Transient(WindowFactory());

        // MessagesAreaViewModel receives a new tab factory from here on every resolution.
        ITabViewModelFactory IServiceProvider<ITabViewModelFactory>.GetService() => Transient(TabViewModelFactory());

        StartupWindow IServiceProvider<StartupWindow>.GetService() =>
            Transient(new StartupWindow(GetService<StartupWindowViewModel>()));

        // Each MainWindow gets new instances of its view model and of the three child views, each
        // with its own new view model, while the services beneath them are the shared singletons.
        MainWindow IServiceProvider<MainWindow>.GetService() =>
            Transient(new MainWindow(GetService<MainWindowViewModel>(), GetService<ControllerListView>(), GetService<MessagesAreaContent>(),
                GetService<RadioPanel>()));

        SettingsWindow IServiceProvider<SettingsWindow>.GetService() =>
            Transient(new SettingsWindow(GetService<SettingsWindowViewModel>()));

        MessagesAreaContent IServiceProvider<MessagesAreaContent>.GetService() =>
            Transient(new MessagesAreaContent(GetService<MessagesAreaViewModel>()));

        ControllerListView IServiceProvider<ControllerListView>.GetService() =>
            Transient(new ControllerListView(GetService<ControllerListViewModel>()));

        RadioPanel IServiceProvider<RadioPanel>.GetService() =>
            Transient(new RadioPanel(GetService<RadioPanelViewModel>()));

        StartupWindowViewModel IServiceProvider<StartupWindowViewModel>.GetService() =>
            Transient(new StartupWindowViewModel());

        // Each MainWindowViewModel receives its own ConnectDialogViewModel, since that is
        // transient as well.
        MainWindowViewModel IServiceProvider<MainWindowViewModel>.GetService() =>
            Transient(new MainWindowViewModel(GetService<IWindowLocationService>(), GetService<IXplaneAdapter>(), GetService<INetworkManager>(),
                GetService<IWindowFactory>(), GetService<IVoiceManager>(), GetService<INetworkAircraftManager>(), GetService<IUserAircraftManager>(),
                GetService<ISoundManager>(), GetService<IMiretroConfig>(), GetService<ConnectDialogViewModel>()));

        SettingsWindowViewModel IServiceProvider<SettingsWindowViewModel>.GetService() =>
            Transient(new SettingsWindowViewModel(GetService<IMiretroConfig>(), GetService<IVoiceManager>(), GetService<ISoundManager>()));

        ConnectDialogViewModel IServiceProvider<ConnectDialogViewModel>.GetService() =>
            Transient(new ConnectDialogViewModel(GetService<ITypeCodesDatabase>(), GetService<INetworkManager>(), GetService<IXplaneAdapter>(),
                GetService<IMiretroConfig>()));

        MessagesAreaViewModel IServiceProvider<MessagesAreaViewModel>.GetService() =>
            Transient(new MessagesAreaViewModel(GetService<ITabViewModelFactory>(), GetService<IChatSessionRegistry>(), GetService<INetworkManager>()));

        ControllerListViewModel IServiceProvider<ControllerListViewModel>.GetService() =>
            Transient(new ControllerListViewModel());

        RadioPanelViewModel IServiceProvider<RadioPanelViewModel>.GetService() =>
            Transient(new RadioPanelViewModel(GetService<IXplaneAdapter>(), GetService<IVoiceManager>(), GetService<IMiretroConfig>()));

        // One registry is shared by every MessagesAreaViewModel, although each of those view
        // models is new per resolution.
        IChatSessionRegistry IServiceProvider<IChatSessionRegistry>.GetService() =>
            Singleton(ref _IChatSessionRegistry, () => new ChatSessionRegistry());

        // The type test selects the matching explicit interface getter; a type with no
        // IServiceProvider<T> on this class throws from JabHelpers.CreateServiceNotFoundException.
        // Registrations must not depend on themselves through a chain, since each getter would
        // call the next without end.
        [DebuggerHidden]
        public T GetService<T>() => this is IServiceProvider<T> provider
            ? provider.GetService()
            : throw JabHelpers.CreateServiceNotFoundException<T>();

        /// <summary>
        /// Disposes what the container created, newest first.
        /// </summary>
        public void Dispose()
        {
            // The list is taken and cleared under the lock, so a second or concurrent Dispose
            // finds null and returns; the Dispose calls themselves then run outside the lock.
            List<object>? disposables;
            lock (this)
            {
                disposables = _disposables;
                _disposables = null;
            }

            // Nothing was ever recorded, or Dispose has already run.
            if (disposables == null)
                return;

            // Dependencies are built and recorded before their dependents, so walking backwards
            // disposes, for example, NetworkManager before the AuthTokenManager and config it was
            // given, where those are disposable.
            for (var i = disposables.Count - 1; i >= 0; i--)
            {
                (disposables[i] as IDisposable)?.Dispose();
            }
        }

        // A singleton is created once, under the container's lock.
        private TImplementation Singleton<TImplementation>(ref TImplementation? field, Func<TImplementation> create)
            where TImplementation : class
        {
            // field == default is a null test here, since TImplementation is a class. The unlocked
            // check skips the lock once the instance exists, and the second check inside keeps two
            // racing threads from both calling create.
            if (field == default)
                lock (this)
                    if (field == default)
                    {
                        // create() resolves its own dependencies while this lock is held; a C#
                        // lock is reentrant on the same thread, so nested Singleton calls do not
                        // deadlock.
                        field = create();
                        // If create() throws, the assignment never happens and field stays null,
                        // so the next request tries again.
                        TryAddDisposable(field);
                    }

            // Every later call returns the cached instance as its concrete type; the interface
            // getter converts it to the service type.
            return field;
        }

        // A transient is created on every resolution; a disposable one is still disposed with the
        // container.
        private TImplementation Transient<TImplementation>(TImplementation value)
        {
            // Every disposable transient stays in the list until the container is disposed,
            // however many times it is resolved.
            TryAddDisposable(value);
            return value;
        }

        private void TryAddDisposable(object? value)
        {
            // Only IDisposable instances are recorded; the list is created on first use, under the
            // same lock the singletons use.
            if (value is IDisposable)
                lock (this)
                    (_disposables ??= new List<object>()).Add(value);
        }
    }
}
