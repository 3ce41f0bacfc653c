/*
 * Exercises device selection, capture metering and sound-effect playback through miniaudio, which
 * here writes each playback device's output to a float file named after the device id in
 * MINIAUDIO_PLAYBACK_DIR and reads microphone input from MINIAUDIO_CAPTURE_FILE. Each test gets
 * its own temp directory, set by the constructor and deleted by Dispose. Tests feed input by
 * writing raw 32-bit float files, then poll the output files through ReadPlayback and WaitUntil
 * until the expected samples appear or ten seconds pass.
 */
using System.Collections.Concurrent;
using MIROLOR.Sdk.Net.Domain.Audio;
using MIROLOR.Sdk.Net.Domain.Events;
using MIROLOR.Sdk.Net.Domain.Session;

namespace MIROLOR.Sdk.Net.Tests;

/// <summary>
/// The SDK's device jobs through the miniaudio stand-in (stubs/miniaudio). The stand-in reads its
/// environment variables when a device starts, and they are process-wide, so these tests share one
/// collection and never run at the same time.
/// </summary>
[Collection("Audio devices")]
public sealed class AudioDeviceTests : IDisposable
{
    private enum Sound { Tone }

    /// <summary>
    /// Per-test output directory; xUnit creates a new instance for each test, so every test starts
    /// with an empty directory.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("miniaudio-").FullName;

    /// <summary>
    /// Points playback output at this test's directory and overwrites any capture file a previous
    /// test set, since the variables outlive each test instance.
    /// </summary>
    public AudioDeviceTests()
    {
        setenv("MINIAUDIO_PLAYBACK_DIR", _dir, 1);
        setenv("MINIAUDIO_CAPTURE_FILE", "", 1);
    }

    // The stand-in reads the native environment, which Environment.SetEnvironmentVariable leaves
    // untouched on Unix.
    [System.Runtime.InteropServices.DllImport("libc")]
    private static extern int setenv(string name, string value, int overwrite);

    /// <summary>
    /// Removes the directory recursively, including the playback files the devices wrote.
    /// </summary>
    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public void Client_lists_backend_and_devices_and_opens_them()
    {
        using var client = new MirolorClient("test", ClientType.Pilot);
        AudioBackendsChangedEventArgs? backends = null;
        CaptureDevicesChangedEventArgs? capture = null;
        PlaybackDevicesChangedEventArgs? playback = null;
        client.BackendsChanged += (_, e) => backends = e;
        client.CaptureDevicesChanged += (_, e) => capture = e;
        client.PlaybackDevicesChanged += (_, e) => playback = e;

        // The handlers run during these calls: EnumerateAudioBackends has raised the backends
        // event before it returns, and SetAudioBackend raises both device lists before it returns,
        // which is why capture and playback are read straight after.
        client.EnumerateAudioBackends();
        Assert.Equal("PulseAudio", Assert.Single(backends!.Backends).Value);
        Assert.True(client.SetAudioBackend(backends.Backends.Keys.Single()));
        var microphone = Assert.Single(capture!.Devices);
        Assert.Equal(2, playback!.Devices.Count);

        Assert.True(client.SetCaptureDevice(microphone.Id));
        Assert.True(client.SetHeadsetDevice(playback.Devices[0].Id));
        Assert.True(client.SetSpeakerDevice(playback.Devices[1].Id));
        foreach (var device in playback.Devices)
        {
            // Each opened playback device keeps writing to its own file; 960 samples is 20 ms at
            // 48 kHz, so this only checks that the device started. The device name labels any
            // failure.
            Assert.True(WaitUntil(() => ReadPlayback(device.Id).Length >= 960), device.Name);
        }

        // A backend that fails to start leaves no context; choosing the working one again starts it afresh.
        Assert.False(client.SetAudioBackend(AudioBackend.Alsa));
        Assert.True(client.SetAudioBackend(AudioBackend.PulseAudio));
        // Restarting the backend raises the capture list again, so capture now holds the fresh
        // list, and its single microphone must open.
        Assert.True(client.SetCaptureDevice(Assert.Single(capture!.Devices).Id));
    }

    [Fact]
    public void Capture_drives_the_vu_meter_and_input_gain_scales_it()
    {
        // A 0.8 s loop: 20 frames at half scale (-6 dB), then 20 frames of silence.
        var file = Path.Combine(_dir, "capture.f32");
        // 40 frames of 960 samples each, 38,400 floats; only the first 20 frames are filled, and
        // the rest stay zero.
        var samples = new float[40 * 960];
        Array.Fill(samples, 0.5f, 0, 20 * 960);
        // The samples are written as raw native-endian 32-bit floats with no header.
        File.WriteAllBytes(file, System.Runtime.InteropServices.MemoryMarshal.AsBytes(samples.AsSpan()).ToArray());
        setenv("MINIAUDIO_CAPTURE_FILE", file, 1);

        using var client = new MirolorClient("test", ClientType.Pilot);
        var levels = new ConcurrentQueue<double>();
        client.VuLevelChanged += (_, level) => levels.Enqueue(level);
        client.SetAudioBackend(AudioBackend.PulseAudio);
        Assert.True(client.SetCaptureDevice("standin-microphone"));

        // Loud frames at -6 dB drive the meter above 0.8; the second wait needs the latest reading
        // near zero, which only the silent half gives.
        Assert.True(WaitUntil(() => levels.Any(l => l > 0.8)));
        Assert.True(WaitUntil(() => levels.TryPeek(out _) && levels.Last() < 0.01));

        // At a tenth of the gain the loud part sits at -26 dB: 0.35 on the meter.
        client.SetInputGain(0.1f);
        // The first second lets readings taken at full gain drain; after clearing, the next second
        // covers more than one 0.8 s loop, so it holds a loud stretch.
        Thread.Sleep(1000);
        levels.Clear();
        Thread.Sleep(1000);
        Assert.InRange(levels.Max(), 0.3, 0.4);
    }

    [Fact]
    public void Sound_effect_reaches_the_playback_device_until_StopAll()
    {
        // A sawtooth from -15000 to 14700 repeating every 100 samples; 4800 samples is 0.1 s at 48
        // kHz.
        var wav = WriteWav(Path.Combine(_dir, "tone.wav"), Enumerable.Range(0, 4800).Select(i => (short)((i % 100 - 50) * 300)));
        using var player = new SoundEffectPlayer<Sound>();
        var speakers = player.GetAvailablePlaybackDevices()[1];
        Assert.True(player.SetPlaybackDevice(speakers.Id));
        player.RegisterSound(Sound.Tone, SoundSource.FromFile(wav));

        player.Play(Sound.Tone, loop: true);
        // The player is expected to turn each 16-bit sample into sample / 32768, so -15000 becomes
        // about -0.4578; IndexOf needs the whole 4800-sample run to appear contiguously in the
        // output.
        var expected = Enumerable.Range(0, 4800).Select(i => (i % 100 - 50) * 300 / 32768f).ToArray();
        Assert.True(WaitUntil(() => ReadPlayback(speakers.Id).AsSpan().IndexOf(expected) >= 0));

        player.StopAll();
        // The first pause lets already queued audio flush; samples written in the next 200 ms must
        // exist, showing the device keeps running, and must all be silent.
        Thread.Sleep(100);
        var stoppedAt = ReadPlayback(speakers.Id).Length;
        Thread.Sleep(200);
        var after = ReadPlayback(speakers.Id)[stoppedAt..];
        Assert.NotEmpty(after);
        Assert.All(after, s => Assert.Equal(0f, s));
    }

    [Fact]
    public void A_file_without_RIFF_header_is_refused_and_plays_nothing()
    {
        var bad = Path.Combine(_dir, "bad.wav");
        File.WriteAllText(bad, "this is not a wave file");
        Assert.Throws<InvalidDataException>(() => Core.Audio.Sources.WavFileReader.LoadFromFile(bad));

        using var player = new SoundEffectPlayer<Sound>();
        // A null id is accepted, and the output is then read from the first listed device's file.
        Assert.True(player.SetPlaybackDevice(null));
        player.RegisterSound(Sound.Tone, SoundSource.FromFile(bad));
        // Playing the unreadable sound is expected not to throw; the device still runs and emits
        // only zeros.
        player.Play(Sound.Tone);
        Thread.Sleep(200);
        var output = ReadPlayback(player.GetAvailablePlaybackDevices()[0].Id);
        Assert.NotEmpty(output);
        Assert.All(output, s => Assert.Equal(0f, s));
    }

    private float[] ReadPlayback(string deviceId)
    {
        var path = Path.Combine(_dir, deviceId + ".f32");
        // A missing file means the device has not written anything yet, so it is treated as empty
        // output.
        if (!File.Exists(path)) return [];
        var bytes = File.ReadAllBytes(path);
        // Masking with ~3 drops a trailing partial float when the file is read mid-write; for
        // example, 1027 bytes give 256 floats.
        return System.Runtime.InteropServices.MemoryMarshal.Cast<byte, float>(bytes.AsSpan(0, bytes.Length & ~3)).ToArray();
    }

    private static bool WaitUntil(Func<bool> condition)
    {
        // Polls every 10 ms for up to 10 s, checking before each sleep; it returns false on
        // timeout so the caller's Assert.True fails.
        for (var deadline = DateTime.UtcNow.AddSeconds(10); DateTime.UtcNow < deadline; Thread.Sleep(10))
        {
            if (condition()) return true;
        }
        return false;
    }

    /// <summary>Writes a 48 kHz 16-bit mono WAV file.</summary>
    private static string WriteWav(string path, IEnumerable<short> samples)
    {
        var data = samples.ToArray();
        using var writer = new BinaryWriter(File.Create(path));
        // The RIFF size counts the 36 header bytes after this field plus the data bytes; for 4800
        // samples that is 36 + 9600 = 9636.
        writer.Write("RIFF"u8); writer.Write(36 + data.Length * 2); writer.Write("WAVE"u8);
        // A 16-byte fmt chunk with format 1 (PCM) and one channel.
        writer.Write("fmt "u8); writer.Write(16); writer.Write((short)1); writer.Write((short)1);
        // Byte rate 96000 is 48000 samples times 2 bytes; block align 2 is one 16-bit mono sample.
        writer.Write(48000); writer.Write(96000); writer.Write((short)2); writer.Write((short)16);
        writer.Write("data"u8); writer.Write(data.Length * 2);
        foreach (var s in data) writer.Write(s);
        return path;
    }
}
