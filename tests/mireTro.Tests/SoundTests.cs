/*
 * Plays notification sounds through SoundManager to an audio device that writes its output samples
 * to a file, then checks which events make sound. Each test makes a new playback folder and points
 * MINIAUDIO_PLAYBACK_DIR at it. Samples reads the file back as 32-bit floats, and any non-zero
 * sample means a sound played. File lengths recorded between steps let a later check look only at
 * samples written after that point.
 */
using System.Runtime.InteropServices;
using Microsoft.Extensions.DependencyInjection;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Sounds;
using Servers;

namespace mireTro.Tests;

public class SoundTests
{
    // The audio stand-in reads the native environment, which Environment.SetEnvironmentVariable
    // leaves untouched on Unix.
    [DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    [Fact]
    public async Task PrivateMessagePlaysItsSoundOnlyWhileItsAlertIsOn()
    {
        var file = SpeakersPlaybackFile();
        var config = new MiretroConfig { NotificationSoundsAudioDeviceId = "standin-speakers", AlertPrivateMessage = true };
        using var sounds = new SoundManager(config);

        EventBus.Instance.Publish(new PrivateMessageReceived("EDDF_TWR", "hello"));
        await SimulatorLinkTests.WaitUntil(() => Samples(file, 0).Any(s => s != 0));

        // Waits for the first sound to finish before recording the length, so its tail is not
        // counted as output of the second message.
        Thread.Sleep(1500);
        var played = new FileInfo(file).Length;
        config.AlertPrivateMessage = false;
        EventBus.Instance.Publish(new PrivateMessageReceived("EDDF_TWR", "again"));
        Thread.Sleep(1000);
        // The file still grows, so playback ran on, and every new sample is zero, so the second
        // message played nothing.
        Assert.True(new FileInfo(file).Length > played);
        Assert.All(Samples(file, played), s => Assert.Equal(0f, s));
    }

    [Fact]
    public async Task DisconnectAlertPlaysWhenTheServerEndsTheSessionNotOnTheUsersDisconnect()
    {
        var file = SpeakersPlaybackFile();
        await using var servers = await HttpServices.StartAsync(0);
        var provider = new AppConfigurationProvider(new Downloader()) { ConfigurationUrl = HttpServices.BaseUrl(servers) + "/configuration.json" };
        await provider.Initialize();
        var config = new MiretroConfig { UserId = "1000001", PasswordDecrypted = "secret1", NotificationSoundsAudioDeviceId = "standin-speakers", AlertDisconnected = true };
        using var network = new NetworkManager(provider, config, new AuthTokenManager(provider, config), new ClientAuth());
        using var sounds = new SoundManager(config);

        await network.Connect("AB12", "B738", null, false);
        await SimulatorLinkTests.WaitUntil(() => network.IsConnected);
        network.Disconnect();
        Thread.Sleep(1500);
        // A missing file gives no samples, which Assert.All also accepts.
        Assert.All(Samples(file, 0), s => Assert.Equal(0f, s));

        var server = servers.Services.GetRequiredService<NetworkServer>();
        await network.Connect("AB12", "B738", null, false);
        await SimulatorLinkTests.WaitUntil(() => network.IsConnected);
        // Ending the session from the server side is what should trigger the alert.
        server.Command("kill AB12 Test");
        await SimulatorLinkTests.WaitUntil(() => Samples(file, 0).Any(s => s != 0));

        Thread.Sleep(1500);
        var played = new FileInfo(file).Length;
        await network.Connect("AB12", "B738", null, false);
        await SimulatorLinkTests.WaitUntil(() => network.IsConnected);
        // Stopping the server during a session triggers it too; only samples written after played
        // are checked.
        server.Dispose();
        await SimulatorLinkTests.WaitUntil(() => Samples(file, played).Any(s => s != 0));
    }

    /// <summary>
    /// A new playback folder for the audio stand-in; returns the file the Stand-in Speakers write.
    /// </summary>
    private static string SpeakersPlaybackFile()
    {
        var playback = Directory.CreateTempSubdirectory("sounds-").FullName;
        setenv("MINIAUDIO_PLAYBACK_DIR", playback, 1);
        PathProvider.SetAppDataPath(AppContext.BaseDirectory);
        return Path.Combine(playback, "standin-speakers.f32");
    }

    /// <summary>
    /// from is a byte offset (a file length measured earlier), and each float takes four bytes.
    /// </summary>
    private static float[] Samples(string file, long from) =>
        File.Exists(file) ? MemoryMarshal.Cast<byte, float>(File.ReadAllBytes(file).AsSpan((int)from)).ToArray() : [];
}
