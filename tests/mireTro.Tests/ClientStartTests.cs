/*
 * Starts the client the way its ServiceProvider container composes it and checks what the main
 * window shows, and checks separately that the startup window shows a published status in the
 * Roboto font. InitializeAsync points PathProvider at a fresh temp folder and starts the
 * HttpServices servers before each test. DisposeAsync disposes the simulator and then the servers.
 * The main-window test sets the simulator port and configuration URL, initializes the
 * configuration and downloads type codes, all before it resolves MainWindow. It then polls until
 * the simulator link and the radio frequencies appear in the window's texts.
 */
extern alias simulator;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Media;
using Avalonia.VisualTree;
using Microsoft.AspNetCore.Builder;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Container;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Networking.TypeCodes;
using Quamerio.Miretro.Ui.MessagesArea;
using Quamerio.Miretro.Ui.Startup;
using Quamerio.Miretro.Ui.ViewModels;
using Quamerio.Miretro.Ui.Views;
using Servers;
using SimulatorStandIn = simulator::Simulator.SimulatorStandIn;

namespace mireTro.Tests;

/// <summary>
/// The client's start as App composes it: its container with the real services, against the
/// stand-in servers and the simulator stand-in, in-process.
/// </summary>
public class ClientStartTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own SimulatorStandIn. That
    /// includes the startup-window test, which never uses it. Port 0 is passed, and the port the
    /// simulator reports is read back from Port.
    /// </summary>
    private readonly SimulatorStandIn _simulator = new(0, TextWriter.Null);
    private WebApplication _servers = null!;

    public async Task InitializeAsync()
    {
        PathProvider.SetAppDataPath(Directory.CreateTempSubdirectory().FullName);
        _servers = await HttpServices.StartAsync(0);
    }

    public async Task DisposeAsync()
    {
        _simulator.Dispose();
        await _servers.DisposeAsync();
    }

    [AvaloniaFact]
    public async Task MainWindowOpensWithTheSimulatorsRadios()
    {
        using var container = new ServiceProvider();
        container.GetService<IMiretroConfig>().XplanePort = _simulator.Port;
        var configuration = container.GetService<IAppConfigurationProvider>();
        // The URL comes from the started server's base address, so it follows whatever port
        // HttpServices.StartAsync(0) ended up on.
        configuration.ConfigurationUrl = HttpServices.BaseUrl(_servers) + "/configuration.json";
        await configuration.Initialize();
        await container.GetService<ITypeCodesDatabase>().DownloadTypeCodes();

        var window = container.GetService<MainWindow>();
        window.Show();

        var viewModel = Assert.IsType<MainWindowViewModel>(window.DataContext);
        // The test waits for the simulator link before waiting for the frequency text, and then
        // asserts the second frequency once the first is shown.
        await SimulatorLinkTests.WaitUntil(() => viewModel.IsSimConnected);
        await SimulatorLinkTests.WaitUntil(() => Texts(window).Contains("122.800"));
        Assert.Contains("121.500", Texts(window));
        // Single throws unless exactly one button in the visual tree has the string content
        // "CONNECT".
        var connect = window.GetVisualDescendants().OfType<Button>().Single(b => b.Content as string == "CONNECT");
        Assert.True(connect.IsEffectivelyEnabled);
        Assert.Contains("Nearby Controllers", Texts(window));
        Assert.Contains("Messages", Texts(window));

        // The tabs' view models live as long as the app; here they end with the test.
        var messagesArea = window.GetVisualDescendants().OfType<MessagesAreaContent>().Single();
        foreach (var tab in ((MessagesAreaViewModel)messagesArea.DataContext!).Tabs.OfType<IDisposable>())
            tab.Dispose();
    }

    [AvaloniaFact]
    public void StartupWindowShowsTheStatus()
    {
        var window = new StartupWindow(new StartupWindowViewModel());
        window.Show();

        // The assertions run straight after Publish, so the test expects the window's text to be
        // updated by the time Publish returns.
        EventBus.Instance.Publish(new StartupStatusChanged("Updating aircraft type database..."));

        Assert.NotNull(window.Icon);
        var status = window.GetVisualDescendants().OfType<TextBlock>().Single(t => t.Text == "Updating aircraft type database...");
        Assert.Equal("Roboto", status.FontFamily.FamilyNames[0]);
        // This checks that the font actually resolves to a Roboto glyph typeface, not only that
        // Roboto is the family name the text block asks for.
        Assert.True(FontManager.Current.TryGetGlyphTypeface(new Typeface(status.FontFamily), out var typeface));
        Assert.Equal("Roboto", typeface!.FamilyName);
        window.Close();
    }

    /// <summary>
    /// Collects the text of each TextBlock and the string content of each ContentControl, such as a
    /// button labelled "CONNECT". It drops nulls through OfType&lt;string&gt;.
    /// </summary>
    private static List<string> Texts(Control root) =>
        root.GetVisualDescendants().Select(c => c switch
        {
            TextBlock t => t.Text,
            ContentControl { Content: string s } => s,
            _ => null
        }).OfType<string>().ToList();
}
