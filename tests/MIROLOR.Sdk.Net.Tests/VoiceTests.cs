/*
 * Runs end-to-end voice sessions between several clients against HTTP services started in-process,
 * with the audio library reading a one-second 440 Hz tone as microphone input and writing each
 * playback device to a file in the test directory. InitializeAsync sets the audio environment and
 * starts the services before any client exists. Client builds a configured client whose event
 * handlers choose the backend and devices as the lists arrive, and Connect waits for the voice
 * server. DisposeAsync disposes every client before stopping the services, then deletes the
 * directory.
 */
using MIROLOR.Sdk.Net.Domain.Audio;
using MIROLOR.Sdk.Net.Domain.Session;

using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

using Servers;

namespace MIROLOR.Sdk.Net.Tests;

/// <summary>
/// Voice through the sign-in, voice API and UDP relay stand-ins, with the audio device stand-in.
/// </summary>
[Collection("Audio devices")]
public class VoiceTests : IAsyncLifetime
{
    private readonly string _dir = Directory.CreateTempSubdirectory("voice-").FullName;
    /// <summary>
    /// Every client made by Client, disposed in DisposeAsync before the services stop.
    /// </summary>
    private readonly List<MirolorClient> _clients = [];
    /// <summary>
    /// Assigned in InitializeAsync, which xUnit runs before each test.
    /// </summary>
    private WebApplication _servers = null!;
    private string _api = string.Empty;

    [System.Runtime.InteropServices.DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    public async Task InitializeAsync()
    {
        // The microphone plays a 440 Hz tone at half scale; each playback device writes its own file.
        var tone = Enumerable.Range(0, 48_000).Select(i => 0.5f * MathF.Sin(2 * MathF.PI * 440 * i / 48_000)).ToArray();
        File.WriteAllBytes(Path.Combine(_dir, "tone.f32"), System.Runtime.InteropServices.MemoryMarshal.AsBytes(tone.AsSpan()).ToArray());
        setenv("MINIAUDIO_CAPTURE_FILE", Path.Combine(_dir, "tone.f32"), 1);
        setenv("MINIAUDIO_PLAYBACK_DIR", _dir, 1);
        // Port 0 lets the OS pick a free port; BaseUrl gives the address the clients use.
        _servers = await HttpServices.StartAsync(0);
        _api = HttpServices.BaseUrl(_servers);
    }

    public async Task DisposeAsync()
    {
        _clients.ForEach(c => c.Dispose());
        await _servers.DisposeAsync();
        Directory.Delete(_dir, true);
    }

    private MirolorClient Client(string user, string password, string callsign, uint frequency, bool transmit, int playbackDevice = 0)
    {
        var client = new MirolorClient("Tests", baseUrl: _api);
        _clients.Add(client);
        // The handlers are attached before EnumerateAudioBackends so the chain runs: choosing the
        // first backend raises the device lists, which pick the first microphone and the requested
        // playback device as headset.
        client.BackendsChanged += (_, e) => client.SetAudioBackend(e.Backends.Keys.First());
        client.CaptureDevicesChanged += (_, e) => client.SetCaptureDevice(e.Devices[0].Id);
        client.PlaybackDevicesChanged += (_, e) => client.SetHeadsetDevice(e.Devices[playbackDevice].Id);
        client.EnumerateAudioBackends();
        client.SetCredentials(user, password);
        client.SetCallsign(callsign);
        // The frequency is in Hz and routed to the headset, so received audio lands in the chosen
        // playback device's file.
        client.AddFrequency("COM1", frequency, PlaybackDeviceRoute.Headset);
        client.SetRx("COM1", true);
        client.SetTx("COM1", transmit);
        client.SetClientPosition(51.47, -0.45, 100, 100);
        return client;
    }

    private static async Task Connect(MirolorClient client)
    {
        // Subscribed before ConnectAsync so an early event is not missed; TrySetResult ignores
        // later connections. WaitAsync throws TimeoutException after 10 s.
        var connected = new TaskCompletionSource();
        client.VoiceServerConnected += (_, _) => connected.TrySetResult();
        await client.ConnectAsync();
        await connected.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    [Fact]
    public async Task TransmissionIsReceivedOnTheSameFrequencyOnly()
    {
        var sender = Client("1000001", "secret1", "ab12", 122_800_000, transmit: true);
        // Only the receiver uses playback device 1, so the speakers file holds its output alone.
        var receiver = Client("1000002", "secret2", "CD34", 122_800_000, transmit: false, playbackDevice: 1);
        var elsewhere = Client("1000003", "secret3", "EF56", 121_500_000, transmit: false);
        var heard = new TaskCompletionSource<string>();
        var heardElsewhere = false;
        var apiConnected = false;
        var ptt = new List<bool>();
        sender.ApiServerConnected += (_, _) => apiConnected = true;
        sender.PttStateChanged += (_, e) => ptt.Add(e.IsPressed);
        receiver.StationRxBegin += (_, e) => heard.TrySetResult(e.Callsign);
        elsewhere.StationRxBegin += (_, _) => heardElsewhere = true;
        await Task.WhenAll(Connect(sender), Connect(receiver), Connect(elsewhere));
        Assert.True(apiConnected);
        // Gives the sessions time to settle before transmitting.
        await Task.Delay(500);

        var playbackFile = Path.Combine(_dir, "standin-speakers.f32");
        sender.SetPtt(true);
        // The lowercase callsign comes back upper-cased.
        Assert.Equal("AB12", await heard.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // A second of transmission gives the tone time to reach the receiver's playback file.
        await Task.Delay(1000);
        sender.SetPtt(false);

        // PTT must report exactly one press followed by one release.
        Assert.Equal([true, false], ptt);
        Assert.False(heardElsewhere);
        var played = System.Runtime.InteropServices.MemoryMarshal.Cast<byte, float>(File.ReadAllBytes(playbackFile)).ToArray();
        // Samples above 0.05 show that the tone was played rather than silence.
        Assert.Contains(played, s => Math.Abs(s) > 0.05f);
    }

    [Fact]
    public async Task WrongPasswordIsReportedAsBadPassword()
    {
        var client = Client("1000001", "wrong", "AB12", 122_800_000, transmit: false);
        var error = new TaskCompletionSource<ApiSessionErrorType>();
        client.ApiServerError += (_, e) => error.TrySetResult(e.Error);
        await client.ConnectAsync();
        // The failure arrives as an event; ConnectAsync itself returns without throwing.
        Assert.Equal(ApiSessionErrorType.BadPassword, await error.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        Assert.False(client.IsApiConnected);
    }

    [Fact]
    public async Task SilentVoiceServerMakesTheClientReconnectThroughTheApi()
    {
        var relay = _servers.Services.GetRequiredService<VoiceRelay>();
        var client = Client("1000001", "secret1", "AB12", 122_800_000, transmit: false);
        await Connect(client);
        // Attached after the first connection, so reconnected completes only on a later
        // VoiceServerConnected.
        var timedOut = new TaskCompletionSource<VoiceSessionErrorType>();
        var reconnected = new TaskCompletionSource();
        client.VoiceSessionError += (_, e) => timedOut.TrySetResult(e.Error);
        client.VoiceServerConnected += (_, _) => reconnected.TrySetResult();

        // With heartbeats unanswered, the client must report Timeout within 20 s; answering again
        // lets it reconnect through the API.
        relay.AnswerHeartbeats = false;
        Assert.Equal(VoiceSessionErrorType.Timeout, await timedOut.Task.WaitAsync(TimeSpan.FromSeconds(20)));
        relay.AnswerHeartbeats = true;
        await reconnected.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.True(client.IsVoiceConnected);
    }
}
