using Avalonia;
using Avalonia.Headless;
using CommunityToolkit.Mvvm.Input;
using mireTro.Installer.Config;
using mireTro.Installer.Io;
using mireTro.Installer.ViewModels;
using mireTro.Installer.ViewModels.Installer.Steps;
using Quamerio.Miretro.Shared.MessageBox;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace mireTro.Installer.Tests;

public class InstallerTests : IDisposable
{
    private readonly string _root = Directory.CreateTempSubdirectory("installer-test").FullName;

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<Application>().UseHeadless(new AvaloniaHeadlessPlatformOptions());

    public void Dispose()
    {
        EmbeddedPayload.Source = typeof(EmbeddedPayload).Assembly;
        Directory.Delete(_root, true);
    }

    private string MakeXplane(string name, bool withExecutable = true)
    {
        var dir = Path.Combine(_root, name);
        Directory.CreateDirectory(Path.Combine(dir, "Resources", "plugins"));
        if (withExecutable)
            File.WriteAllText(Path.Combine(dir, "X-Plane-x86_64"), "");
        return dir;
    }

    [Fact]
    public async Task Install_PutsClientPluginSoundsAndCredentialsInPlace()
    {
        EmbeddedPayload.Source = typeof(InstallerTests).Assembly;
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(_root, "data"));
        var xplane = MakeXplane("X-Plane 12");
        var app = Path.Combine(_root, "app");
        var state = new WizardStateService { MiretroInstallFolder = app, XplaneInstances = [xplane] };
        var overlay = new MessageBoxOverlayViewModel();

        using var session = HeadlessUnitTestSession.StartNew(typeof(InstallerTests));
        var error = await session.Dispatch(async () =>
        {
            var install = new StepFour_InstallViewModel(state, overlay);
            var run = ((IAsyncRelayCommand)install.CompleteCommand).ExecuteAsync(null);
            // A failure shows the message box and waits for an answer, so it is read from there.
            while (!run.IsCompleted && !overlay.IsVisible)
                await Task.Delay(20);
            if (overlay.IsVisible)
                return overlay.Message;

            var credentials = new StepFive_CredentialsViewModel(state, overlay)
            {
                QuamerioId = "1234567", QuamerioPassword = "s3cret", RealName = "Test Pilot",
            };
            await ((IAsyncRelayCommand)credentials.CompleteCommand).ExecuteAsync(null);
            return install.InstallComplete ? null : "install not complete";
        }, CancellationToken.None);

        Assert.Null(error);
        var client = Path.Combine(app, AppImageLaunchConfigWriter.ClientFileName);
        Assert.True(File.GetUnixFileMode(client).HasFlag(UnixFileMode.UserExecute));
        Assert.Contains(client, File.ReadAllText(Path.Combine(_root, "data", "applications", "mireTro.desktop")));
        Assert.True(File.Exists(Path.Combine(xplane, "Resources", "plugins", "mireTro", "lin_x64", "mireTro.xpl")));
        Assert.Equal(8, Directory.GetFiles(Path.Combine(app, "Sounds"), "*.wav").Length);
        var config = new MiretroConfig();
        config.LoadConfig();
        Assert.Equal(("1234567", "s3cret", "Test Pilot"), (config.UserId, config.PasswordDecrypted, config.Name));
    }

    [Fact]
    public void Locator_AcceptsOnlyFoldersWithResourcesAndTheExecutable()
    {
        var valid = MakeXplane("X-Plane 12");
        var invalid = MakeXplane("Not X-Plane", withExecutable: false);
        var home = Path.Combine(_root, "home");
        Directory.CreateDirectory(Path.Combine(home, ".x-plane"));
        File.WriteAllLines(Path.Combine(home, ".x-plane", "x-plane_install_12.txt"), [valid, invalid, "", valid + "/"]);
        var oldHome = Environment.GetEnvironmentVariable("HOME");
        Environment.SetEnvironmentVariable("HOME", home);
        try
        {
            Assert.Equal([valid], XplaneInstallationLocator.FindValidXPlaneInstances());
        }
        finally
        {
            Environment.SetEnvironmentVariable("HOME", oldHome);
        }

        // A folder picked inside the install resolves to its root; one outside it does not.
        Assert.True(XplaneInstallationLocator.TryResolveXPlaneInstall(Path.Combine(valid, "Resources", "plugins"), out var resolved));
        Assert.Equal(valid, resolved);
        Assert.False(XplaneInstallationLocator.TryResolveXPlaneInstall(invalid, out _));
    }

    [Fact]
    public void Payload_WithoutPackages_SaysWhatItLacks()
    {
        EmbeddedPayload.Source = typeof(object).Assembly;

        Assert.False(EmbeddedPayload.HasClient);
        Assert.Equal("", EmbeddedPayload.Version);
        Assert.Null(EmbeddedPayload.ReadReleaseNotes());
        var error = Assert.Throws<FileNotFoundException>(() => EmbeddedPayload.OpenPlugin());
        Assert.Contains("plugin package", error.Message);
    }
}
