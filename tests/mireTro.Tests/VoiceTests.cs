/*
 * Builds voice through the app's ServiceProvider while the simulator holds push-to-talk. It then
 * connects a second MirolorClient tuned to 122.800 and passes once that client reports receiving
 * this client's callsign. Configuration and radio state are in place before IVoiceManager is
 * resolved, and the network connection comes last.
 */
extern alias simulator;
using MIROLOR.Sdk.Net;
using MIROLOR.Sdk.Net.Domain.Audio;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Container;
using Quamerio.Miretro.Io;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Voice;
using Servers;
using SimulatorStandIn = simulator::Simulator.SimulatorStandIn;

namespace mireTro.Tests;

/// <summary>
/// Voice as App composes it, against the stand-in servers, the simulator stand-in and the audio
/// stand-in, in-process.
/// </summary>
public class VoiceTests
{
    [Fact]
    public async Task SimulatorPttTransmitsToAnotherClientOnTheFrequency()
    {
        // A fresh temporary app data folder, so the container's config does not load or overwrite
        // another test's file.
        PathProvider.SetAppDataPath(Directory.CreateTempSubdirectory("voice-").FullName);
        using var simulator = new SimulatorStandIn(0, TextWriter.Null);
        await using var servers = await HttpServices.StartAsync(0);
        using var container = new ServiceProvider();
        var config = container.GetService<IMiretroConfig>();
        (config.XplanePort, config.UserId, config.PasswordDecrypted) = (simulator.Port, "1000001", "secret1");
        var configuration = container.GetService<IAppConfigurationProvider>();
        configuration.ConfigurationUrl = HttpServices.BaseUrl(servers) + "/configuration.json";
        await configuration.Initialize();
        // As in App, the simulator link is up with its radios (here holding PTT) before voice starts.
        simulator.Execute("ptt on");
        await SimulatorLinkTests.WaitUntil(() => container.GetService<IXplaneAdapter>().CurrentRadioStack?.PttPressed == true);
        // Resolving the service is what starts voice; the returned instance is not needed.
        container.GetService<IVoiceManager>();

        // The other client listens on COM1's frequency, 122.800.
        using var other = new MirolorClient("Tests", baseUrl: HttpServices.BaseUrl(servers));
        // Continuations run asynchronously, so the awaiting test does not resume on the thread
        // raising StationRxBegin.
        var heard = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        // Picks the first backend and the first playback device as each list arrives.
        other.BackendsChanged += (_, e) => other.SetAudioBackend(e.Backends.Keys.First());
        other.PlaybackDevicesChanged += (_, e) => other.SetHeadsetDevice(e.Devices[0].Id);
        other.StationRxBegin += (_, e) => heard.TrySetResult(e.Callsign);
        other.EnumerateAudioBackends();
        other.SetCredentials("1000002", "secret2");
        other.SetCallsign("CD34");
        // 122_800_000 is 122.800 scaled by a million.
        other.AddFrequency("COM1", 122_800_000, PlaybackDeviceRoute.Headset);
        other.SetRx("COM1", true);
        other.SetClientPosition(50.03, 8.57, 0, 111);
        await other.ConnectAsync();

        await container.GetService<INetworkManager>().Connect("AB12", "C172", null, false);
        Assert.Equal("AB12", await heard.Task.WaitAsync(TimeSpan.FromSeconds(15)));
    }
}
