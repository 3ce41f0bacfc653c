/*
 * Wraps the miniaudio native library to run one mono capture device and two playback outputs: a
 * mono speaker and a headset that is mono or two-channel. All three use 48 kHz float samples in
 * 960-frame (20 ms) periods. One context, created in the constructor and rebuilt by
 * SetBackendAndReinitialize, owns every device, so devices are stopped before the context is torn
 * down and are not restarted afterwards. The native data callbacks regroup captured samples into
 * fixed 960-sample frames for an ISampleSink, and spread frames pulled from ISampleSource objects
 * over whatever block sizes the device asks for. _audioLock guards the sink, the sources and the
 * partial-frame state that the callbacks share with the setters.
 */
using System.Runtime.InteropServices;
using MIROLOR.Sdk.Net.Core.Audio.Abstractions;
using MIROLOR.Sdk.Net.Core.Audio.Interop;
using MIROLOR.Sdk.Net.Domain.Audio;
using MIROLOR.Sdk.Net.src.Core.Audio.Abstractions;
using Microsoft.Extensions.Logging;

namespace MIROLOR.Sdk.Net.Core.Audio;

internal class MiniAudioDeviceManager : IDisposable
{
    private readonly ILogger? _logger;
    private readonly CancellationTokenSource _cts = new();
    /// <summary>
    /// Taken by the three data callbacks and by the sink and source setters, so a setter never
    /// swaps an object while a callback is using it.
    /// </summary>
    private readonly Lock _audioLock = new();

    private ma_log_ptr _logHandle;
    private ma_backend _backend;


    private ma_context_ptr _context;
    /// <summary>
    /// The callback delegates are held in fields so they stay reachable for as long as native code
    /// may call them through the function pointers handed to it.
    /// </summary>
    private readonly ma_log_callback_proc _logCallback;


    private ma_device_ptr _captureDevice;
    private string _captureDeviceId = string.Empty;
    private readonly ma_device_data_proc _captureCallback;
    private readonly ma_device_notification_proc _captureDeviceNotificationCallback;
    /// <summary>
    /// Receives a copy of each native capture block and grows to the largest frameCount seen;
    /// _captureFrameBuffer holds the 960-sample frame being assembled across callbacks.
    /// </summary>
    private float[] _captureCallbackBuffer = new float[960];
    private readonly float[] _captureFrameBuffer = new float[960];
    private bool _captureDeviceStarted;

    private ma_device_ptr _speakerDevice;
    private string _speakerDeviceId = string.Empty;
    private ma_device_data_proc _speakerCallback;
    /// <summary>
    /// Scratch buffer for the speaker callback, grown to the largest frameCount seen;
    /// _speakerSourceFrameBuffer holds the last frame pulled from the speaker source.
    /// </summary>
    private float[] _speakerCallbackBuffer = new float[960];
    private readonly float[] _speakerSourceFrameBuffer = new float[960];
    private bool _speakerDeviceStarted;

    private ma_device_ptr _headsetDevice;
    private string _headsetDeviceId = string.Empty;
    private ma_device_data_proc _headsetCallback;
    private float[] _headsetCallbackBuffer = new float[960];
    /// <summary>
    /// Not readonly because the headset callback reallocates it at 960 × HeadsetChannelCount
    /// samples when the channel count grows.
    /// </summary>
    private float[] _headsetSourceFrameBuffer = new float[960];
    private bool _headsetDeviceStarted;
    private bool _splitAudioChannels;

    private bool _contextInitialized;
    private bool _disposed;
    private AudioBackend? _activeBackend;

    private ISampleSource? _speakerSource;
    private ISampleSource? _headsetSource;
    private ISampleSink? _captureSink;

    /// <summary>
    /// Number of samples already collected in _captureFrameBuffer, from 0 to 959 between callbacks;
    /// reaching 960 hands the frame to the sink and resets it.
    /// </summary>
    private int _captureFrameBufferFill;

    /// <summary>
    /// Read position in the last pulled speaker frame; after the first pull, offset plus available
    /// always equals the frame buffer length.
    /// </summary>
    private int _speakerSourceFrameBufferOffset;
    /// <summary>
    /// Samples still unread in the last pulled speaker frame; zero makes the next fill pull a new
    /// frame from the source.
    /// </summary>
    private int _speakerSourceFrameBufferAvailable;

    private int _headsetSourceFrameBufferOffset;
    private int _headsetSourceFrameBufferAvailable;

    /// <summary>
    /// Two when channels are split, otherwise one; it sets both the headset device's channel count
    /// and the sample sizes of the headset buffers.
    /// </summary>
    private int HeadsetChannelCount => _splitAudioChannels ? 2 : 1;

    /// <summary>
    /// Raised synchronously by EnumerateBackends; the device list events are raised by
    /// RefreshDeviceLists.
    /// </summary>
    public event EventHandler<Dictionary<AudioBackend, string>>? BackendsChanged;
    public event EventHandler<List<AudioDeviceInfo>>? CaptureDevicesChanged;
    public event EventHandler<List<AudioDeviceInfo>>? PlaybackDevicesChanged;
    private EventHandler<EventArgs>? CaptureDeviceStopped;

    /// <summary>
    /// Allocates the context, log and device handles, then sets up logging before the context
    /// because the context config takes the log handle; a logging failure throws, so construction
    /// fails.
    /// </summary>
    public MiniAudioDeviceManager(ILogger? logger = null)
    {
        _logger = logger;
        _context = new ma_context_ptr(true);
        _logHandle = new ma_log_ptr(true);
        _captureDevice = new ma_device_ptr(true);
        _speakerDevice = new ma_device_ptr(true);
        _headsetDevice = new ma_device_ptr(true);
        _captureCallback = CaptureDeviceDataCallback;
        _speakerCallback = SpeakerDeviceDataCallback;
        _headsetCallback = HeadsetDeviceDataCallback;
        _captureDeviceNotificationCallback = CaptureDeviceNotificationCallback;
        _logCallback = LogCallback;

        InitializeLogging();
        InitializeContext();
    }

    /// <summary>
    /// Swapped under the lock so the capture callback sees either the old sink or the new one for a
    /// whole block.
    /// </summary>
    public void SetCaptureSink(ISampleSink sink)
    {
        using (_audioLock.EnterScope())
        {
            _captureSink = sink;
        }
    }

    public void SetSpeakerSource(ISampleSource source)
    {
        using (_audioLock.EnterScope())
        {
            _speakerSource = source;
        }
    }

    public void SetHeadsetSource(ISampleSource source)
    {
        using (_audioLock.EnterScope())
        {
            _headsetSource = source;
        }
    }

    /// <summary>
    /// If the requested backend is already active, only the device lists are refreshed. Otherwise
    /// every device is stopped before the old context is released, because the devices belong to
    /// that context. Devices are not restarted: their started flags are left false, so calling
    /// SetSpeakerDevice, SetHeadsetDevice or StartCaptureDevice again, even with the same ID, opens
    /// them on the new context.
    /// </summary>
    public bool SetBackendAndReinitialize(AudioBackend backend)
    {
        if (_contextInitialized && _activeBackend == backend)
        {
            _logger?.LogInformation("SetBackendAndReinitialize: backend {Backend} already active, skipping reinit", backend);
            RefreshDeviceLists();
            return true;
        }

        StopCaptureDevice();
        StopSpeakerDevice();
        StopHeadsetDevice();

        if (_contextInitialized)
        {
            MiniAudioNative.ma_context_uninit(_context);
        }

        _backend = ToMaBackend(backend);
        var config = MiniAudioNative.ma_context_config_init();
        config.pLog = _logHandle;

        // Passing a one-element backend list limits miniaudio to that backend only, rather than
        // letting it fall back to another one.
        var result = MiniAudioNative.ma_context_init([_backend], ref config, _context);
        // If this fails, the earlier context has already been uninitialized, so the flag is
        // cleared: a later call for any backend, the earlier one included, initializes afresh.
        if (result != ma_result.success)
        {
            _logger?.LogWarning("Failed to reinitialize MiniAudio context: {Result}", result);
            _contextInitialized = false;
            return false;
        }

        _contextInitialized = true;
        _activeBackend = backend;
        _logger?.LogInformation("MiniAudio context initialized using backend: {Backend}", _backend);
        RefreshDeviceLists();
        return true;
    }

    /// <summary>
    /// Backends that ToAudioBackend maps to None are dropped before the dictionary is built, so
    /// subscribers see only backends that have an AudioBackend value.
    /// </summary>
    public void EnumerateBackends()
    {
        var backends = MiniAudioNative
            .GetAvailableBackends()
            .Select(kvp => new
            {
                Backend = ToAudioBackend(kvp.Key),
                kvp.Value
            })
            .Where(x => x.Backend != AudioBackend.None)
            .ToDictionary(
                keySelector: x => x.Backend,
                elementSelector: x => x.Value);
        BackendsChanged?.Invoke(this, backends);
    }

    /// <summary>
    /// Both lists are read first and both events are then raised, capture before playback.
    /// </summary>
    public void RefreshDeviceLists()
    {
        var captureDevices = EnumerateDevices(AudioDeviceType.Capture);
        var playbackDevices = EnumerateDevices(AudioDeviceType.Playback);
        CaptureDevicesChanged?.Invoke(this, captureDevices);
        PlaybackDevicesChanged?.Invoke(this, playbackDevices);
    }

    private void InitializeContext()
    {
        var config = MiniAudioNative.ma_context_config_init();
        // The log handle is attached to the config here; InitializeLogging has run before this
        // method in the constructor.
        config.pLog = _logHandle;

        // An empty backend list lets miniaudio pick its own default backend order.
        var result = MiniAudioNative.ma_context_init([], ref config, _context);
        if (result != ma_result.success)
        {
            _logger?.LogWarning("Failed to create MiniAudio context: {Result}", result);
        }
        _contextInitialized = true;
    }


    private void InitializeLogging()
    {
        var result = MiniAudioNative.ma_log_init(_logHandle);
        if (result != ma_result.success)
        {
            throw new InvalidOperationException("Failed to initialize MiniAudio logging");
        }

        var callback = new ma_log_callback();
        callback.SetLogCallback(_logCallback);
        MiniAudioNative.ma_log_register_callback(_logHandle, callback);
    }

    /// <summary>
    /// miniaudio levels 1, 2 and 3 map to error, warning and information; any other level,
    /// including its debug level, is logged as debug. Trailing CR and LF are trimmed so each entry
    /// holds no line break.
    /// </summary>
    private void LogCallback(nint _, uint level, nint pMessage)
    {
        var message = MarshalHelper.PtrToStringUTF8(pMessage);
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        var trimmed = message.TrimEnd('\r', '\n');

        var logLevel = level switch
        {
            1 => LogLevel.Error,
            2 => LogLevel.Warning,
            3 => LogLevel.Information,
            _ => LogLevel.Debug
        };

        _logger?.Log(logLevel, "[MiniAudio] {Message}", trimmed);
    }

    /// <summary>
    /// Never returns null: a failed query or an empty native list both give an empty array.
    /// </summary>
    internal MaDeviceInfo[] GetCaptureDevices()
    {
        return GetDevices(out _, out var capture) ? capture ?? [] : [];
    }

    internal MaDeviceInfo[] GetPlaybackDevices()
    {
        return GetDevices(out var playback, out _) ? playback ?? [] : [];
    }

    /// <summary>
    /// Returns false, with both outputs null, when the context handle is unallocated or the native
    /// query fails. On success, either array stays null when its native list is null or empty, so
    /// callers must handle null.
    /// </summary>
    private bool GetDevices(out MaDeviceInfo[]? playbackDevices, out MaDeviceInfo[]? captureDevices)
    {
        playbackDevices = null;
        captureDevices = null;

        if (_context.pointer == IntPtr.Zero)
        {
            return false;
        }

        var result = MiniAudioNative.ma_context_get_devices(_context, out var pPlaybackDeviceInfos, out var pCaptureDeviceInfos);
        if (result != ma_result.success)
        {
            _logger?.LogWarning("ma_context_get_devices failed: {Result}", result);
            return false;
        }


        // Playback devices
        if (pPlaybackDeviceInfos != null && pPlaybackDeviceInfos.Length > 0)
        {
            // Each entry is copied into a new MaDeviceInfo holding the device info and the
            // pDeviceId pointer that the start methods later put in the device config.
            playbackDevices = new MaDeviceInfo[pPlaybackDeviceInfos.Length];
            for (var i = 0; i < pPlaybackDeviceInfos.Length; i++)
            {
                playbackDevices[i] = new MaDeviceInfo()
                {
                    deviceInfo = pPlaybackDeviceInfos[i].deviceInfo,
                    pDeviceId = pPlaybackDeviceInfos[i].pDeviceId
                };
            }
        }


        // Capture devices
        if (pCaptureDeviceInfos != null && pCaptureDeviceInfos.Length > 0)
        {
            captureDevices = new MaDeviceInfo[pCaptureDeviceInfos.Length];
            for (var i = 0; i < pCaptureDeviceInfos.Length; i++)
            {
                captureDevices[i] = new MaDeviceInfo()
                {
                    deviceInfo = pCaptureDeviceInfos[i].deviceInfo,
                    pDeviceId = pCaptureDeviceInfos[i].pDeviceId
                };
            }
        }

        return true;
    }

    /// <summary>
    /// IDs are built with the same GetDeviceIdString(_backend) call that the start methods match
    /// against, so an ID from this list finds its device while the backend stays the same. An
    /// exception part-way through is logged, and the entries added before it are still returned.
    /// </summary>
    public List<AudioDeviceInfo> EnumerateDevices(AudioDeviceType deviceType)
    {
        var output = new List<AudioDeviceInfo>();
        if (!_contextInitialized)
        {
            _logger?.LogWarning("Cannot enumerate devices: not initialized");
            return output;
        }

        try
        {
            var res = MiniAudioNative.ma_context_get_devices(_context, out var playbackInfos, out var captureInfos);
            if (res == ma_result.success)
            {
                var infos = (deviceType == AudioDeviceType.Playback)
                    ? playbackInfos
                    : captureInfos;

                if (infos != null)
                {
                    for (var i = 0; i < infos.Length; i++)
                    {
                        var name = infos[i].deviceInfo.GetName();
                        var id = infos[i].deviceInfo.id.GetDeviceIdString(_backend);
                        output.Add(new AudioDeviceInfo(id, name, infos[i].deviceInfo.isDefault != 0, deviceType));
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error enumerating devices");
        }

        _logger?.LogDebug("Enumerated {Count} {DeviceType} devices", output.Count, deviceType);
        return output;
    }

    /// <summary>
    /// Returns true without restarting when the same device is already running; any other ID stops
    /// the current capture device first. The ID is stored before the lookup, so it is kept even
    /// when the device is not found.
    /// </summary>
    public bool StartCaptureDevice(string deviceId)
    {
        if (!_contextInitialized)
        {
            _logger?.LogWarning("Cannot start capture device: audio context not initialized");
            return false;
        }

        if (string.IsNullOrEmpty(deviceId))
        {
            _logger?.LogWarning("Cannot start capture device because the provided device ID is null or empty.");
            return false;
        }

        if (_captureDeviceStarted && _captureDeviceId == deviceId)
        {
            _logger?.LogDebug("Capture device {DeviceId} already active, skipping restart", deviceId);
            return true;
        }

        _captureDeviceId = deviceId;

        StopCaptureDevice();

        try
        {
            _captureDevice = new ma_device_ptr(true);

            if (_captureDevice.pointer == IntPtr.Zero)
            {
                _logger?.LogError("Failed to allocate capture device");
                return false;
            }

            var devices = GetCaptureDevices();

            // The lookup yields default(MaDeviceInfo) when no ID matches, which the Equals check
            // below treats as not found.
            var deviceInfoWrapper = devices.FirstOrDefault(d => d.deviceInfo.id.GetDeviceIdString(_backend) == deviceId);
            if (deviceInfoWrapper.Equals(default(MaDeviceInfo)))
            {
                _logger?.LogError("No capture device found for {deviceId}", deviceId);
                return false;
            }

            var deviceInfo = deviceInfoWrapper.deviceInfo;
            var devicePointer = deviceInfoWrapper.pDeviceId;

            var config = MiniAudioNative.ma_device_config_init(ma_device_type.capture);
            config.capture.pDeviceID = devicePointer;
            config.capture.shareMode = ma_share_mode.shared;
            config.capture.format = ma_format.f32;
            // Mono capture makes one frame equal one sample, which is what the 960-sample
            // regrouping in the data callback relies on; 960 frames at 48000 Hz is 20 ms.
            config.capture.channels = 1;
            config.sampleRate = 48000;
            config.periodSizeInFrames = 960;
            config.SetDataCallback(_captureCallback);
            // The notification callback compares the device pointer it receives with
            // _captureDevice before reacting to a stop.
            config.SetNotificationCallback(_captureDeviceNotificationCallback);

            var result = MiniAudioNative.ma_device_init(_context, ref config, _captureDevice);
            if (result != ma_result.success)
            {
                _logger?.LogError("Failed to initialize capture device: {Result}", result);
                _captureDevice.Free();
                return false;
            }

            result = MiniAudioNative.ma_device_start(_captureDevice);
            if (result != ma_result.success)
            {
                _logger?.LogError("Failed to start capture device: {Result}", result);
                // The device was initialised but would not start, so it is uninitialised before
                // its memory is freed.
                MiniAudioNative.ma_device_uninit(_captureDevice);
                _captureDevice.Free();
                return false;
            }

            _captureDeviceStarted = true;

            _logger?.LogInformation("Capture device selected: {CaptureDevice}", deviceInfo.GetName());
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to start audio capture");
            return false;
        }
    }

    /// <summary>
    /// Does nothing unless a capture device is running. Resetting the fill count discards a partly
    /// assembled frame, so samples from the old device never join the next device's first frame.
    /// </summary>
    public void StopCaptureDevice()
    {
        if (!_captureDeviceStarted)
        {
            return;
        }

        try
        {
            MiniAudioNative.ma_device_stop(_captureDevice);
            MiniAudioNative.ma_device_uninit(_captureDevice);
            _captureDevice.Free();
            _captureDeviceStarted = false;
            _captureFrameBufferFill = 0;
            _logger?.LogInformation("Audio capture stopped");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to stop audio capture");
        }
    }

    /// <summary>
    /// Follows the same steps as StartCaptureDevice, for a mono playback device that the speaker
    /// data callback feeds.
    /// </summary>
    public bool SetSpeakerDevice(string deviceId)
    {
        if (!_contextInitialized)
        {
            _logger?.LogWarning("Cannot start speaker device: audio context not initialized");
            return false;
        }

        if (string.IsNullOrEmpty(deviceId))
        {
            _logger?.LogWarning("Cannot start speaker device because the provided device ID is null or empty.");
            return false;
        }

        if (_speakerDeviceStarted && _speakerDeviceId == deviceId)
        {
            _logger?.LogDebug("Speaker device {DeviceId} already active, skipping restart", deviceId);
            return true;
        }

        _speakerDeviceId = deviceId;

        StopSpeakerDevice();

        try
        {
            _speakerDevice = new ma_device_ptr(true);

            if (_speakerDevice.pointer == IntPtr.Zero)
            {
                _logger?.LogError("Failed to allocate speaker device");
                return false;
            }

            var devices = GetPlaybackDevices();

            var deviceInfoWrapper = devices.FirstOrDefault(d => d.deviceInfo.id.GetDeviceIdString(_backend) == deviceId);
            if (deviceInfoWrapper.Equals(default(MaDeviceInfo)))
            {
                _logger?.LogError("No playback device found for {deviceId}", deviceId);
                return false;
            }

            var deviceInfo = deviceInfoWrapper.deviceInfo;
            var devicePointer = deviceInfoWrapper.pDeviceId;

            // Stored in the field before it goes into the config, so the delegate that native code
            // calls stays reachable.
            _speakerCallback = SpeakerDeviceDataCallback;

            var config = MiniAudioNative.ma_device_config_init(ma_device_type.playback);
            config.playback.pDeviceID = devicePointer;
            config.playback.format = ma_format.f32;
            config.playback.shareMode = ma_share_mode.shared;
            config.playback.channels = 1;
            config.sampleRate = 48000;
            config.periodSizeInFrames = 960;
            config.SetDataCallback(_speakerCallback);

            var result = MiniAudioNative.ma_device_init(_context, ref config, _speakerDevice);
            if (result != ma_result.success)
            {
                _logger?.LogError("Failed to initialize speaker device: {Result}", result);
                _speakerDevice.Free();
                return false;
            }

            result = MiniAudioNative.ma_device_start(_speakerDevice);
            if (result != ma_result.success)
            {
                _logger?.LogError("Failed to start speaker device: {Result}", result);
                MiniAudioNative.ma_device_uninit(_speakerDevice);
                _speakerDevice.Free();
                return false;
            }

            _speakerDeviceStarted = true;

            _logger?.LogInformation("Speaker device selected: {SpeakerDevice}", deviceInfo.GetName());
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to configure speaker device");
            return false;
        }
    }

    /// <summary>
    /// Clearing offset and available drops what remains of the last speaker frame, so the next
    /// device pulls a new frame from the source on its first callback.
    /// </summary>
    public void StopSpeakerDevice()
    {
        if (!_speakerDeviceStarted)
        {
            return;
        }

        try
        {
            MiniAudioNative.ma_device_stop(_speakerDevice);
            MiniAudioNative.ma_device_uninit(_speakerDevice);
            _speakerDevice.Free();
            _speakerDeviceStarted = false;
            _speakerSourceFrameBufferOffset = 0;
            _speakerSourceFrameBufferAvailable = 0;
            _logger?.LogInformation("Speaker device stopped");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to stop speaker device");
        }
    }

    /// <summary>
    /// Like SetSpeakerDevice, but the channel count comes from HeadsetChannelCount, so the split
    /// setting in force when the device opens fixes its layout until it is reopened.
    /// </summary>
    public bool SetHeadsetDevice(string deviceId)
    {
        if (!_contextInitialized)
        {
            _logger?.LogWarning("Cannot start headset device: audio context not initialized");
            return false;
        }

        if (string.IsNullOrEmpty(deviceId))
        {
            _logger?.LogWarning("Cannot start headset device because the provided device ID is null or empty.");
            return false;
        }

        if (_headsetDeviceStarted && _headsetDeviceId == deviceId)
        {
            _logger?.LogDebug("Headset device {DeviceId} already active, skipping restart", deviceId);
            return true;
        }

        _headsetDeviceId = deviceId;

        StopHeadsetDevice();

        try
        {
            _headsetDevice = new ma_device_ptr(true);

            if (_headsetDevice.pointer == IntPtr.Zero)
            {
                _logger?.LogError("Failed to allocate headset device");
                return false;
            }

            var devices = GetPlaybackDevices();

            var deviceInfoWrapper = devices.FirstOrDefault(d => d.deviceInfo.id.GetDeviceIdString(_backend) == deviceId);
            if (deviceInfoWrapper.Equals(default(MaDeviceInfo)))
            {
                _logger?.LogError("No playback device found for {deviceId}", deviceId);
                return false;
            }

            var deviceInfo = deviceInfoWrapper.deviceInfo;
            var devicePointer = deviceInfoWrapper.pDeviceId;

            _headsetCallback = HeadsetDeviceDataCallback;

            var config = MiniAudioNative.ma_device_config_init(ma_device_type.playback);
            config.playback.pDeviceID = devicePointer;
            config.playback.shareMode = ma_share_mode.shared;
            config.playback.format = ma_format.f32;
            config.playback.channels = (uint)HeadsetChannelCount;
            config.sampleRate = 48000;
            config.periodSizeInFrames = 960;
            config.SetDataCallback(_headsetCallback);

            var result = MiniAudioNative.ma_device_init(_context, ref config, _headsetDevice);
            if (result != ma_result.success)
            {
                _logger?.LogError("Failed to initialize headset device: {Result}", result);
                _headsetDevice.Free();
                return false;
            }

            result = MiniAudioNative.ma_device_start(_headsetDevice);
            if (result != ma_result.success)
            {
                _logger?.LogError("Failed to start headset device: {Result}", result);
                MiniAudioNative.ma_device_uninit(_headsetDevice);
                _headsetDevice.Free();
                return false;
            }

            _headsetDeviceStarted = true;

            _logger?.LogInformation("Headset device selected: {HeadsetDevice}", deviceInfo.GetName());
            return true;
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to start headset device");
            return false;
        }
    }

    /// <summary>
    /// Resetting the frame position matters most after a channel change, because leftover samples
    /// were sized for the earlier channel count.
    /// </summary>
    public void StopHeadsetDevice()
    {
        if (!_headsetDeviceStarted)
        {
            return;
        }

        try
        {
            MiniAudioNative.ma_device_stop(_headsetDevice);
            MiniAudioNative.ma_device_uninit(_headsetDevice);
            _headsetDevice.Free();
            _headsetDeviceStarted = false;
            _headsetSourceFrameBufferOffset = 0;
            _headsetSourceFrameBufferAvailable = 0;
            _logger?.LogInformation("Headset playback stopped");
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to stop headset playback");
        }
    }

    public void SetSplitAudioChannels(bool enable)
    {
        if (_splitAudioChannels == enable)
        {
            return;
        }

        // The running headset device stops before the flag changes, so its callback never sees a
        // channel count that its buffer was not opened with, and SetHeadsetDevice, finding it
        // stopped, opens it again with the new count.
        var deviceId = _headsetDeviceStarted ? _headsetDeviceId : string.Empty;
        StopHeadsetDevice();
        _splitAudioChannels = enable;

        if (!string.IsNullOrEmpty(deviceId))
        {
            SetHeadsetDevice(deviceId);
        }
    }


    /// <summary>
    /// Stops all devices before releasing the context that owns them. The log is released last,
    /// after the context that was initialised with it. Returns at once if the context is not marked
    /// initialised.
    /// </summary>
    private void Shutdown()
    {
        if (!_contextInitialized)
        {
            return;
        }

        _cts.Cancel();

        StopCaptureDevice();
        StopSpeakerDevice();
        StopHeadsetDevice();

        MiniAudioNative.ma_context_uninit(_context);
        _context.Free();
        _contextInitialized = false;

        MiniAudioNative.ma_log_uninit(_logHandle);
        _logHandle.Free();

        _logger?.LogInformation("MiniAudio device manager shut down");
    }

    /// <summary>
    /// Reads the device pointer from the first field of the native notification and its type from
    /// byte offset 8. CaptureDeviceStopped is raised only when the pointer is the current capture
    /// device and the type is stopped.
    /// </summary>
    private void CaptureDeviceNotificationCallback(ma_device_notification_ptr pNotification)
    {
        if (pNotification.pointer == IntPtr.Zero || !_captureDeviceStarted)
        {
            return;
        }

        var pDevice = Marshal.ReadIntPtr(pNotification.pointer, 0);
        var notificationType = (ma_device_notification_type)Marshal.ReadInt32(pNotification.pointer, 8);
        if (pDevice == _captureDevice.pointer && notificationType == ma_device_notification_type.stopped)
        {
            CaptureDeviceStopped?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Copies the native block, then splits it across 960-sample frames. For example, with
    /// 441-frame blocks the fill goes 441, then 882; the third block adds 78 to complete a frame
    /// for the sink and leaves 363 for the next one. The same _captureFrameBuffer is then refilled,
    /// so its contents change once PutAudioFrame returns and more samples arrive. Frames are still
    /// assembled when no sink is set, and are then dropped.
    /// </summary>
    private void CaptureDeviceDataCallback(ma_device_ptr pDevice, nint pOutput, nint pInput, uint frameCount)
    {
        if (pInput == IntPtr.Zero || frameCount == 0)
        {
            return;
        }

        try
        {
            if (_captureCallbackBuffer.Length < frameCount)
            {
                _captureCallbackBuffer = new float[(int)frameCount];
            }
            Marshal.Copy(pInput, _captureCallbackBuffer, 0, (int)frameCount);

            using (_audioLock.EnterScope())
            {
                var span = _captureCallbackBuffer.AsSpan(0, (int)frameCount);
                var offset = 0;

                while (offset < span.Length)
                {
                    var space = 960 - _captureFrameBufferFill;
                    var toCopy = Math.Min(space, span.Length - offset);

                    span.Slice(offset, toCopy).CopyTo(_captureFrameBuffer.AsSpan(_captureFrameBufferFill));

                    _captureFrameBufferFill += toCopy;
                    offset += toCopy;

                    if (_captureFrameBufferFill == 960)
                    {
                        _captureSink?.PutAudioFrame(_captureFrameBuffer);
                        _captureFrameBufferFill = 0;
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error in capture callback");
        }
    }

    /// <summary>
    /// Cleared output becomes silence wherever no source data is written. The block is built in a
    /// managed buffer under the lock and copied to the native output pointer after the lock is
    /// released.
    /// </summary>
    private void SpeakerDeviceDataCallback(ma_device_ptr pDevice, nint pOutput, nint pInput, uint frameCount)
    {
        if (pOutput == IntPtr.Zero || frameCount == 0)
        {
            return;
        }

        try
        {
            if (_speakerCallbackBuffer.Length < frameCount)
            {
                _speakerCallbackBuffer = new float[(int)frameCount];
            }
            var outputBuffer = _speakerCallbackBuffer.AsSpan(0, (int)frameCount);
            outputBuffer.Clear();

            using (_audioLock.EnterScope())
            {
                FillPlaybackBuffer(outputBuffer, _speakerSource, _speakerSourceFrameBuffer.AsSpan(),
                    ref _speakerSourceFrameBufferOffset, ref _speakerSourceFrameBufferAvailable);
            }

            Marshal.Copy(_speakerCallbackBuffer, 0, pOutput, (int)frameCount);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error in speaker playback callback");
        }
    }

    /// <summary>
    /// Works in samples rather than frames. With split channels, a 480-frame request needs 960
    /// samples and the source frame buffer holds 1920. The source's samples are passed through in
    /// order, so in two-channel mode the source must supply them interleaved, as miniaudio lays out
    /// its output.
    /// </summary>
    private void HeadsetDeviceDataCallback(ma_device_ptr pDevice, nint pOutput, nint pInput, uint frameCount)
    {
        if (pOutput == IntPtr.Zero || frameCount == 0)
        {
            return;
        }

        try
        {
            var requiredSamples = (int)frameCount * HeadsetChannelCount;
            if (_headsetCallbackBuffer.Length < requiredSamples)
            {
                _headsetCallbackBuffer = new float[requiredSamples];
            }

            // Only ever grows; the span below is trimmed to 960 × HeadsetChannelCount, so in mono
            // mode only the first 960 samples are used.
            if (_headsetSourceFrameBuffer.Length < 960 * HeadsetChannelCount)
            {
                _headsetSourceFrameBuffer = new float[960 * HeadsetChannelCount];
            }

            var outputBuffer = _headsetCallbackBuffer.AsSpan(0, requiredSamples);
            outputBuffer.Clear();

            using (_audioLock.EnterScope())
            {
                FillPlaybackBuffer(outputBuffer, _headsetSource,
                    _headsetSourceFrameBuffer.AsSpan(0, 960 * HeadsetChannelCount),
                    ref _headsetSourceFrameBufferOffset, ref _headsetSourceFrameBufferAvailable);
            }

            Marshal.Copy(_headsetCallbackBuffer, 0, pOutput, requiredSamples);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error in headset playback callback");
        }
    }

    /// <summary>
    /// Spreads whole source frames over output blocks of any size, and keeps the unread tail of a
    /// frame for the next call through the ref counters. For example, with a 960-sample frame and
    /// 480-sample blocks, the first call pulls a frame and leaves 480 available, and the second
    /// call uses them without pulling. A 1200-sample block pulls twice and leaves 720 samples.
    /// </summary>
    private static void FillPlaybackBuffer(Span<float> outputBuffer,
                                           ISampleSource? source,
                                           Span<float> sourceFrameBuffer,
                                           ref int sourceFrameOffset,
                                           ref int sourceFrameAvailable)
    {
        var outputOffset = 0;
        while (outputOffset < outputBuffer.Length)
        {
            if (sourceFrameAvailable == 0)
            {
                sourceFrameOffset = 0;
                if (source != null)
                {
                    source.GetAudioFrame(sourceFrameBuffer);
                }
                else
                {
                    // With no source, zeros are counted as a full frame, so the loop still moves
                    // forward and outputs silence.
                    sourceFrameBuffer.Clear();
                }
                sourceFrameAvailable = sourceFrameBuffer.Length;
            }

            var copyCount = Math.Min(sourceFrameAvailable, outputBuffer.Length - outputOffset);
            sourceFrameBuffer.Slice(sourceFrameOffset, copyCount).CopyTo(outputBuffer.Slice(outputOffset, copyCount));

            sourceFrameOffset += copyCount;
            sourceFrameAvailable -= copyCount;
            outputOffset += copyCount;
        }
    }

    /// <summary>
    /// Maps only the nine listed backends; any other value, including values that ToAudioBackend
    /// can return, throws ArgumentException.
    /// </summary>
    private static ma_backend ToMaBackend(AudioBackend backend)
    {
        return backend switch
        {
            AudioBackend.Wasapi => ma_backend.wasapi,
            AudioBackend.DirectSound => ma_backend.dsound,
            AudioBackend.WinMM => ma_backend.winmm,
            AudioBackend.CoreAudio => ma_backend.coreaudio,
            AudioBackend.Alsa => ma_backend.alsa,
            AudioBackend.PulseAudio => ma_backend.pulseaudio,
            AudioBackend.Jack => ma_backend.jack,
            AudioBackend.AAudio => ma_backend.aaudio,
            AudioBackend.OpenSl => ma_backend.opensl,
            _ => throw new ArgumentException($"Unknown Audio Backend: {backend}")
        };
    }

    /// <summary>
    /// Unmapped native backends become None, which EnumerateBackends filters out.
    /// </summary>
    private static AudioBackend ToAudioBackend(ma_backend backend)
    {
        return backend switch
        {
            ma_backend.wasapi => AudioBackend.Wasapi,
            ma_backend.dsound => AudioBackend.DirectSound,
            ma_backend.winmm => AudioBackend.WinMM,
            ma_backend.coreaudio => AudioBackend.CoreAudio,
            ma_backend.sndio => AudioBackend.Sndio,
            ma_backend.audio4 => AudioBackend.Audio4,
            ma_backend.oss => AudioBackend.OSS,
            ma_backend.pulseaudio => AudioBackend.PulseAudio,
            ma_backend.alsa => AudioBackend.Alsa,
            ma_backend.jack => AudioBackend.Jack,
            ma_backend.aaudio => AudioBackend.AAudio,
            ma_backend.opensl => AudioBackend.OpenSl,
            ma_backend.webaudio => AudioBackend.WebAudio,
            _ => AudioBackend.None
        };
    }

    /// <summary>
    /// Guarded by _disposed, so a second call does nothing.
    /// </summary>
    public void Dispose()
    {
        if (!_disposed)
        {
            Shutdown();
            _cts.Dispose();
            _disposed = true;
        }
    }
}
