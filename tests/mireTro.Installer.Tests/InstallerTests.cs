/*
 * Drives the installer's wizard and uninstaller view models on a headless UI thread against a
 * throwaway temp folder. Simulator installs are faked there as a folder with Resources/plugins and
 * an empty executable. The tests point HOME, XDG_DATA_HOME, a static services URL and the app data
 * path into that folder. All of that is state shared by the whole process, which is why parallel
 * test runs are turned off for the assembly. Step commands go through RunStepAsync, which turns
 * success into null and a failure into the message box text, so a failing assertion shows why the
 * step failed.
 */
using Avalonia;
using Avalonia.Headless;
using CommunityToolkit.Mvvm.Input;
using mireTro.Installer.Config;
using mireTro.Installer.Io;
using mireTro.Installer.ViewModels;
using mireTro.Installer.ViewModels.Installer.Steps;
using mireTro.Installer.ViewModels.Uninstaller.Steps;
using mireTro.Installer.ViewModels.Updater.Steps;
using System.IO.Compression;
using System.Text.Json.Nodes;
using Servers;
using Quamerio.Miretro.Shared.MessageBox;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mireTro.Installer.Tests;

public class InstallerTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temp root, which
    /// Dispose deletes with everything under it.
    /// </summary>
    private readonly string _root = Directory.CreateTempSubdirectory("installer-test").FullName;

    /// <summary>
    /// HeadlessUnitTestSession.StartNew(typeof(InstallerTests)) builds its application from this
    /// static method, which it finds by name on that type.
    /// </summary>
    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Application>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    /// <summary>
    /// HOME is read when the instance is built, before any test changes it, so Dispose can restore
    /// it after the uninstall test points it at the temp root.
    /// </summary>
    private readonly string? _home = Environment.GetEnvironmentVariable("HOME");

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("HOME", _home);
        Directory.Delete(_root, true);
    }

    private string MakeXplane(string name, bool withExecutable = true)
    {
        var dir = Path.Combine(_root, name);
        Directory.CreateDirectory(Path.Combine(dir, "Resources", "plugins"));
        // A folder without the executable file is the kind the locator must reject.
        if (withExecutable)
            File.WriteAllText(Path.Combine(dir, "X-Plane-x86_64"), "");
        return dir;
    }

    /// <summary>
    /// Runs a step's command on the UI thread. A failure shows the message box and waits for an
    /// answer, so it is read from there.
    /// </summary>
    private static Task<string?> RunStepAsync(HeadlessUnitTestSession session, Func<MessageBoxOverlayViewModel, IStepViewModel> create)
        => session.Dispatch(async () =>
        {
            var overlay = new MessageBoxOverlayViewModel();
            var step = create(overlay);
            // ExecuteAsync returns the command's task, which is watched below rather than awaited.
            var run = ((IAsyncRelayCommand)step.CompleteCommand).ExecuteAsync(null);
            // Polls every 20 ms until the command ends or the box appears. A failing command stays
            // pending behind the unanswered box, so awaiting it directly would not return.
            while (!run.IsCompleted && !overlay.IsVisible)
                await Task.Delay(20);
            // A step that ends without error but is not valid still yields a message, so callers
            // can assert null to mean full success.
            return overlay.IsVisible ? overlay.Message : step.IsValid ? null : "step not complete";
        }, CancellationToken.None);

    private async Task<(string Xplane, string App)> InstallAsync(HeadlessUnitTestSession session)
    {
        // The desktop entry is written under this folder, and the install and uninstall tests
        // check it there.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "data"));
        var xplane = MakeXplane("X-Plane 12");
        var state = new WizardStateService { MiretroInstallFolder = Path.Combine(_root, "app"), XplaneInstances = [xplane] };
        // The install step runs first and the credentials step second, as in the wizard, and both
        // share one state object.
        Assert.Null(await RunStepAsync(session, overlay => new StepFour_InstallViewModel(state, overlay)));
        Assert.Null(await RunStepAsync(session, overlay => new StepFive_CredentialsViewModel(state, overlay)
        {
            QuamerioId = "1234567", QuamerioPassword = "s3cret", RealName = "Test Pilot",
        }));
        return (xplane, state.MiretroInstallFolder);
    }

    [Fact]
    public async Task Install_PutsClientPluginSoundsAndCredentialsInPlace()
    {
        using var session = HeadlessUnitTestSession.StartNew(typeof(InstallerTests));
        var (xplane, app) = await InstallAsync(session);

        var client = Path.Combine(app, AppImageLaunchConfigWriter.ClientFileName);
        // The client file must carry the owner's execute bit, and the desktop entry must name its
        // full path.
        Assert.True(File.GetUnixFileMode(client).HasFlag(UnixFileMode.UserExecute));
        Assert.Contains(client, File.ReadAllText(Path.Combine(_root, "data", "applications", "mireTro.desktop")));
        Assert.True(File.Exists(Path.Combine(xplane, "Resources", "plugins", "mireTro", "lin_x64", "mireTro.xpl")));
        Assert.Equal(8, Directory.GetFiles(Path.Combine(app, "Sounds"), "*.wav").Length);
        var config = new MiretroConfig();
        config.LoadConfig();
        // The password is read back through the config's decrypting property, so the stored form
        // must load back to exactly what was entered.
        Assert.Equal(("1234567", "s3cret", "Test Pilot"), (config.UserId, config.PasswordDecrypted, config.Name));
    }

    [Fact]
    public async Task Update_ReplacesClientAndPluginAndHotReloadsThePlugin()
    {
        var xplane = MakeXplane("X-Plane 12");
        var xpl = Path.Combine(xplane, "Resources", "plugins", "mireTro", "lin_x64", "mireTro.xpl");
        var client = Path.Combine(_root, "app", AppImageLaunchConfigWriter.ClientFileName);
        Directory.CreateDirectory(Path.GetDirectoryName(xpl)!);
        Directory.CreateDirectory(Path.GetDirectoryName(client)!);
        File.WriteAllText(xpl, "older plugin");
        File.WriteAllText(client, "older client");
        // The folder already holds a binary, so the endpoint loads at once and has a boot id. The
        // short reload time keeps the test quick.
        await using var plugin = new Simulator.PluginReloadEndpoint(Path.Combine(xplane, "Resources", "plugins", "mireTro"), "0.1.0-dev")
        {
            ReloadTime = TimeSpan.FromMilliseconds(200),
        };
        // The boot id is taken before the update so the test can show afterwards that a new one
        // was issued.
        var bootId = plugin.BootId;
        var state = new WizardStateService { XplaneInstances = [xplane] };

        using var session = HeadlessUnitTestSession.StartNew(typeof(InstallerTests));
        Assert.Null(await RunStepAsync(session, overlay =>
            new StepThree_UpdateViewModel(state, overlay, client, $"127.0.0.1:{plugin.Port}")));

        Assert.NotEqual("older plugin", File.ReadAllText(xpl));
        Assert.NotEqual("older client", File.ReadAllText(client));
        // The endpoint clears its boot id on a reload and sets a new one only after ReloadTime.
        // Both checks therefore pass only if the reload was accepted and the plugin had loaded
        // again by the time they run.
        Assert.NotNull(plugin.BootId);
        Assert.NotEqual(bootId, plugin.BootId);
    }

    [Fact]
    public async Task PluginUpdate_FailingInOneFolder_RestoresEveryFolder()
    {
        string[] folders = [MakeXplane("A"), MakeXplane("B")];
        var xpls = folders.Select(x => Path.Combine(x, "Resources", "plugins", "mireTro", "lin_x64", "mireTro.xpl")).ToList();
        foreach (var xpl in xpls)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(xpl)!);
            File.WriteAllText(xpl, "older plugin");
        }
        using var archive = new ZipArchive(EmbeddedPayload.OpenPlugin());
        using var update = await PluginUpdateSet.StageAsync(archive, folders);

        // Removing the new binary staged beside the second folder's plugin makes committing that
        // folder fail, possibly after the first folder has already been switched.
        File.Delete(xpls[1] + ".miretro-new");

        Assert.Throws<IOException>(update.CommitAll);
        // Both folders must hold the old content again, the first one included.
        Assert.All(xpls, xpl => Assert.Equal("older plugin", File.ReadAllText(xpl)));
    }

    [Fact]
    public async Task Csl_InstallsThePackageAndItsEntry_AndWritesNothingOnARefusedPassword()
    {
        await using var servers = await HttpServices.StartAsync(0);
        // ServicesUrl is static, so it stays set for any later test in the process.
        StepSix_CslViewModel.ServicesUrl = HttpServices.BaseUrl(servers);
        var xplane = MakeXplane("X-Plane 12");
        // The first attempt uses a password that the test service refuses.
        var state = new WizardStateService { XplaneInstances = [xplane], QuamerioCid = "1000001", QuamerioPassword = "wrong" };
        var overlay = new MessageBoxOverlayViewModel();
        var csl = new StepSix_CslViewModel(state, overlay);

        var refused = csl.DownloadModelSet.ExecuteAsync(null);
        while (!refused.IsCompleted && !overlay.IsVisible)
            await Task.Delay(20);
        Assert.StartsWith("The CSL package could not be installed", overlay.Message);
        // Answering the box lets the failed command finish, so it can be awaited.
        overlay.OkCommand.Execute(null);
        await refused;
        Assert.False(csl.DownloadComplete);
        var resources = Path.Combine(xplane, "Resources", "plugins", "mireTro", "Resources");
        // A refused download must not even create the plugin's Resources folder.
        Assert.False(Directory.Exists(resources));

        // With the accepted password, the same command now installs the package.
        state.QuamerioPassword = "secret1";
        await csl.DownloadModelSet.ExecuteAsync(null);
        Assert.True(csl.DownloadComplete);
        Assert.True(File.Exists(Path.Combine(resources, "CSL", "Bluebell", "xsb_aircraft.txt")));
        // The config entry holds the package path relative to the simulator root, with forward
        // slashes.
        Assert.Equal("Resources/plugins/mireTro/Resources/CSL/Bluebell",
            JsonNode.Parse(File.ReadAllText(Path.Combine(resources, "config.json")))!["cslPackages"]![0]!["path"]!.ToString());
    }

    [Fact]
    public async Task Uninstall_RemovesWhatTheInstallWrote_AndRefusesAFolderThatIsNoInstall()
    {
        using var session = HeadlessUnitTestSession.StartNew(typeof(InstallerTests));
        var (xplane, app) = await InstallAsync(session);
        // The install list under HOME, the one the locator reads, now names the installed
        // simulator, so the uninstall can find the plugin folder it must remove.
        Directory.CreateDirectory(Path.Combine(_root, ".x-plane"));
        File.WriteAllText(Path.Combine(_root, ".x-plane", "x-plane_install_12.txt"), xplane);
        Environment.SetEnvironmentVariable("HOME", _root);
        var uninstall = new StepThree_UninstallViewModel(new StepTwo_SelectPluginsViewModel(), new StepFour_FinishViewModel());

        var downloads = Directory.CreateDirectory(Path.Combine(_root, "Downloads")).FullName;
        // With the app data path pointed at a folder that holds no install, the uninstall must
        // refuse and leave that folder in place.
        PathProvider.SetAppDataPath(downloads);
        await uninstall.UninstallCommand.ExecuteAsync(null);
        Assert.Contains("not a mireTro installation", uninstall.ErrorMessage);
        Assert.True(Directory.Exists(downloads));

        PathProvider.SetAppDataPath(app);
        await uninstall.UninstallCommand.ExecuteAsync(null);
        // ErrorMessage is passed as the assertion message, so a failed uninstall shows its reason.
        Assert.True(uninstall.IsComplete, uninstall.ErrorMessage);
        Assert.False(Directory.Exists(app));
        Assert.False(Directory.Exists(Path.Combine(xplane, "Resources", "plugins", "mireTro")));
        Assert.False(File.Exists(Path.Combine(_root, "data", "applications", "mireTro.desktop")));
    }

    [Fact]
    public void Locator_AcceptsOnlyFoldersWithResourcesAndTheExecutable()
    {
        var valid = MakeXplane("X-Plane 12");
        var invalid = MakeXplane("Not X-Plane", withExecutable: false);
        var home = Path.Combine(_root, "home");
        Directory.CreateDirectory(Path.Combine(home, ".x-plane"));
        // The list has four lines: the valid folder, one without the executable, a blank line, and
        // the valid folder with a trailing slash. Only one entry may come back, so the blank and
        // invalid lines are skipped and the slash variant adds no second entry.
        File.WriteAllLines(Path.Combine(home, ".x-plane", "x-plane_install_12.txt"), [valid, invalid, "", valid + "/"]);
        var oldHome = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", home);
        try
        {
            Assert.Equal([valid], XplaneInstallationLocator.FindValidXPlaneInstances());
        }
        finally
        {
            // HOME is restored in finally because a failed assertion would otherwise leave it
            // changed for the rest of the test.
            Environment.SetEnvironmentVariable("HOME", oldHome);
        }

        // A folder picked inside the install resolves to its root; one outside it does not.
        Assert.True(XplaneInstallationLocator.TryResolveXPlaneInstall(Path.Combine(valid, "Resources", "plugins"), out var resolved));
        Assert.Equal(valid, resolved);
        Assert.False(XplaneInstallationLocator.TryResolveXPlaneInstall(invalid, out _));
    }
}
