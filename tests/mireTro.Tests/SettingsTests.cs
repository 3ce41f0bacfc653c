/*
 * Opens the Settings window's view model from the app's own ServiceProvider, changes values on its
 * pages, and checks what Apply, Cancel and OK leave in MiretroConfig.json, in the application's
 * resources and in the simulator's log. Each test gets a new temporary app data folder and a
 * simulator on a free port. Before any test runs, the in-process HTTP services are started and the
 * remote configuration is loaded. The class passes itself as the ICloseable the commands close, so
 * _closed records whether the window would have closed. Saved reloads the file into a fresh
 * MiretroConfig, so assertions see what reached disk rather than values held in memory.
 */
extern alias simulator;
using Avalonia;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Microsoft.AspNetCore.Builder;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Container;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Ui;
using Quamerio.Miretro.Ui.Settings;
using Quamerio.Miretro.Ui.ViewModels;
using Quamerio.Miretro.Updates;
using Servers;
using SimulatorStandIn = simulator::Simulator.SimulatorStandIn;

namespace mireTro.Tests;

/// <summary>
/// The Settings window's five pages through its view model, with the app's services, the
/// MiretroConfig.json they save to and the simulator stand-in.
/// </summary>
public class SettingsTests : IAsyncLifetime, ICloseable
{
    private readonly StringWriter _simulatorLog = new();
    private readonly TextWriter _log;
    private readonly SimulatorStandIn _simulator;
    private readonly ServiceProvider _container = new();
    private readonly IMiretroConfig _config;
    private readonly string _file;
    private bool _closed;
    private WebApplication _servers = null!;

    public SettingsTests()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        // Set before any service is resolved, so the config the container creates saves into this
        // folder.
        PathProvider.SetAppDataPath(folder);
        _file = Path.Combine(folder, "MiretroConfig.json");
        // The simulator writes its log through this synchronized wrapper, and the colour test
        // reads _simulatorLog under a lock on the same object.
        _log = TextWriter.Synchronized(_simulatorLog);
        _simulator = new SimulatorStandIn(0, _log);
        _config = _container.GetService<IMiretroConfig>();
        _config.XplanePort = _simulator.Port;
    }

    // Voice, which the Audio page drives, starts as in App: once the remote configuration is loaded.
    public async Task InitializeAsync()
    {
        _servers = await HttpServices.StartAsync(0);
        var configuration = _container.GetService<IAppConfigurationProvider>();
        configuration.ConfigurationUrl = HttpServices.BaseUrl(_servers) + "/configuration.json";
        await configuration.Initialize();
    }

    public async Task DisposeAsync()
    {
        _container.Dispose();
        _simulator.Dispose();
        await _servers.DisposeAsync();
    }

    void ICloseable.Close() => _closed = true;

    private SettingsWindowViewModel Open()
    {
        // Writes the file before the window opens, so the cancel test has a saved copy to compare
        // against.
        _config.SaveConfig();
        return _container.GetService<SettingsWindowViewModel>();
    }

    /// <summary>
    /// Single throws unless exactly one tab's view model is of type T.
    /// </summary>
    private static T Page<T>(SettingsWindowViewModel settings) => settings.Tabs.Select(t => t.ViewModel).OfType<T>().Single();

    private static MiretroConfig Saved()
    {
        var saved = new MiretroConfig();
        saved.LoadConfig();
        return saved;
    }

    [AvaloniaFact]
    public async Task EachPagesChangeIsSavedOnApplyAndTakesEffect()
    {
        using var settings = Open();
        // Entered in lower case; the assertion below expects it saved as EDDF.
        Page<NetworkSettingsViewModel>(settings).HomeAirport = "eddf";
        Page<NotificationsSettingsViewModel>(settings).AlertRadioMessage = false;
        Page<AudioSettingsViewModel>(settings).Com1Volume = 40;
        var fonts = Page<FontsSettingsViewModel>(settings);
        fonts.MessagesFontSize = 18;
        fonts.MessageColors.Single(c => c.Role == MessageColorRole.Server).ColorHex = "#112233";
        Page<MiscSettingsViewModel>(settings).ReleaseChannel = UpdateChannel.Beta;

        settings.ApplyChangesCommand.Execute(null);

        var saved = Saved();
        Assert.Equal(("EDDF", false, 40, 18.0, "#112233", UpdateChannel.Beta),
            (saved.HomeAirport, saved.AlertRadioMessage, saved.Com1Volume, saved.MessagesFontSize, saved.ServerMessageColor, saved.ReleaseChannel));
        // After Apply nothing is left pending, so the command is disabled.
        Assert.False(settings.ApplyChangesCommand.CanExecute(null));
        // In effect: the messages area's resources, and the plugin's colours (0x112233).
        Assert.Equal(18.0, Application.Current!.Resources["MessagesFontSize"]);
        Assert.Equal(Color.Parse("#112233"), ((ISolidColorBrush)Application.Current.Resources["ServerMessageColor"]!).Color);
        // 0x112233 is 1122867 in decimal (17·65536 + 34·256 + 51), the form in which the simulator
        // logs it.
        await SimulatorLinkTests.WaitUntil(() => { lock (_log) return _simulatorLog.ToString().Contains("MessageColorsDto(Server=1122867 "); });
    }

    [AvaloniaFact]
    public async Task CancelAfterAChangeAsksThenLeavesTheFileAndRevertsAudio()
    {
        using var settings = Open();
        var before = File.ReadAllText(_file);
        Page<NetworkSettingsViewModel>(settings).RealName = "Someone Else";
        var audio = Page<AudioSettingsViewModel>(settings);
        audio.MicrophoneGain = 6;

        // Not awaited yet: the command waits on the confirmation overlay, so the window stays open
        // until Yes is chosen.
        var cancel = settings.CancelCommand.ExecuteAsync(this);
        Assert.True(settings.MessageBoxOverlay.IsVisible);
        Assert.False(_closed);
        settings.MessageBoxOverlay.YesCommand.Execute(null);
        await cancel;

        Assert.True(_closed);
        Assert.Equal(before, File.ReadAllText(_file));
        // Cancelling also reverts the Audio page's change, back to 0.
        Assert.Equal(0, audio.MicrophoneGain);
    }

    [AvaloniaFact]
    public void ResetColorsGivesTheDefaultsAndOkSavesThem()
    {
        // Non-default colours go in first, so the reset has something to change.
        _config.ServerMessageColor = _config.ErrorMessageColor = "#010203";
        using var settings = Open();

        Page<FontsSettingsViewModel>(settings).ResetMessageColorsToDefaultsCommand.Execute(null);
        settings.OkCommand.Execute(this);

        Assert.True(_closed);
        var saved = Saved();
        Assert.Equal([MessageColorDefaults.GetDefault(MessageColorRole.Server), MessageColorDefaults.GetDefault(MessageColorRole.Error)],
            [saved.ServerMessageColor, saved.ErrorMessageColor]);
    }
}
