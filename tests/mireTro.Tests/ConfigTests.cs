/*
 * Saves a MiretroConfig into a temp folder that both the client's PathProvider and the installer's
 * PathProvider use, then reads it back with each of them. Loading before any save must throw
 * FileNotFoundException, and the saved JSON must not hold the password as plain text. A password
 * the installer changes and saves must reach the client, and the client's Com1Volume must survive
 * that save.
 */
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Updates;
using InstallerConfig = mireTro.Installer.Config.MiretroConfig;
using InstallerPaths = mireTro.Installer.Io.PathProvider;

namespace mireTro.Tests;

public class ConfigTests
{
    [Fact]
    public void ConfigIsSavedAndReadBackByClientAndInstaller()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        PathProvider.SetAppDataPath(folder);
        // Both path providers point at one folder, so they read and write the same
        // MiretroConfig.json.
        InstallerPaths.SetAppDataPath(folder);
        Assert.Throws<FileNotFoundException>(() => new MiretroConfig().LoadConfig());

        var saved = new MiretroConfig
        {
            UserId = "1000001", Name = "Test Pilot", PasswordDecrypted = "s3cret!", Com1Volume = 42,
            ReleaseChannel = UpdateChannel.Beta, MainWindowPosition = new WindowPosition(10, 20, 800, 600, false),
            RecentConnection = new ConnectInfo("DLH123", "A20N", "ABCD", false, false)
        };
        saved.SaveConfig();
        Assert.DoesNotContain("s3cret!", File.ReadAllText(Path.Combine(folder, "MiretroConfig.json")));

        var loaded = new MiretroConfig();
        loaded.LoadConfig();
        Assert.Equal(("1000001", "Test Pilot", "s3cret!", 42, UpdateChannel.Beta),
            (loaded.UserId, loaded.Name, loaded.PasswordDecrypted, loaded.Com1Volume, loaded.ReleaseChannel));
        Assert.Equal(saved.MainWindowPosition, loaded.MainWindowPosition);
        Assert.Equal(saved.RecentConnection, loaded.RecentConnection);
        // A loaded user id, name and password leave IsConfigRequired false.
        Assert.False(loaded.IsConfigRequired);

        // The installer reads the client's password, and what it saves keeps the client's settings.
        var installer = new InstallerConfig();
        installer.LoadConfig();
        Assert.Equal("s3cret!", installer.PasswordDecrypted);
        installer.PasswordDecrypted = "changed";
        installer.SaveConfig();

        // Reloads the same client instance, so the values come only from the file the installer
        // wrote.
        loaded.LoadConfig();
        Assert.Equal(("changed", 42), (loaded.PasswordDecrypted, loaded.Com1Volume));
    }
}
