using System.Runtime.InteropServices;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Sounds;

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
        var playback = Directory.CreateTempSubdirectory("sounds-").FullName;
        setenv("MINIAUDIO_PLAYBACK_DIR", playback, 1);
        PathProvider.SetAppDataPath(AppContext.BaseDirectory);
        var config = new MiretroConfig { NotificationSoundsAudioDeviceId = "standin-speakers", AlertPrivateMessage = true };
        using var sounds = new SoundManager(config);
        var file = Path.Combine(playback, "standin-speakers.f32");

        EventBus.Instance.Publish(new PrivateMessageReceived("EDDF_TWR", "hello"));
        await SimulatorLinkTests.WaitUntil(() => Samples(file, 0).Any(s => s != 0));

        Thread.Sleep(1500);
        var played = new FileInfo(file).Length;
        config.AlertPrivateMessage = false;
        EventBus.Instance.Publish(new PrivateMessageReceived("EDDF_TWR", "again"));
        Thread.Sleep(1000);
        Assert.True(new FileInfo(file).Length > played);
        Assert.All(Samples(file, played), s => Assert.Equal(0f, s));
    }

    private static float[] Samples(string file, long from) =>
        File.Exists(file) ? MemoryMarshal.Cast<byte, float>(File.ReadAllBytes(file).AsSpan((int)from)).ToArray() : [];
}
