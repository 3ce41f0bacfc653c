/*
 * Plays enum-keyed sound effects through a MiniAudio playback device as mono 32-bit float audio at
 * 48 kHz. The constructor sets up a MiniAudio log and context once. SetPlaybackDevice then opens
 * and starts a device whose data callback pulls mixed frames from a single
 * SoundEffectPlaybackSource. Callers register a SoundSource for each enum value; on first use Play
 * loads and caches its samples, then hands them to the playback source. Play does nothing until
 * SetPlaybackDevice has succeeded, and Dispose tears down the device, then the context, then the
 * log, the reverse of setup order.
 */
using System.Runtime.InteropServices;
using MIROLOR.Sdk.Net.Core.Audio.Interop;
using MIROLOR.Sdk.Net.Core.Audio.Sources;
using MIROLOR.Sdk.Net.Domain.Audio;
using Microsoft.Extensions.Logging;

namespace MIROLOR.Sdk.Net;

/// <summary>
/// Plays sound effects through a selected audio playback device with mixed output streaming.
/// </summary>
/// <typeparam name="TSound">The sound enum type.</typeparam>
public class SoundEffectPlayer<TSound> : IDisposable
    where TSound : struct, Enum
{
    private readonly ILogger? _logger;
    /// <summary>
    /// Mixer used both by callers through Play and StopAll and by PlaybackDeviceCallback, which
    /// reads frames from it on the audio thread.
    /// </summary>
    private readonly SoundEffectPlaybackSource _playbackSource;

    private ma_log_ptr _logHandle;
    /// <summary>
    /// The delegate is kept in a field so the garbage collector cannot reclaim it while native code
    /// still holds a function pointer to it.
    /// </summary>
    private ma_log_callback_proc? _logCallback;
    /// <summary>
    /// Read from the native context after init and used to turn device IDs into strings, so IDs
    /// from enumeration and from SetPlaybackDevice compare alike.
    /// </summary>
    private ma_backend _backend;
    private ma_context_ptr _context;
    private ma_device_ptr _playbackDevice;
    /// <summary>
    /// Kept in a field for the same reason as _logCallback: the native device calls it every
    /// period.
    /// </summary>
    private ma_device_data_proc? _deviceCallback;
    /// <summary>
    /// Set only after ma_context_init succeeds; device enumeration and device selection return
    /// early while it is false.
    /// </summary>
    private bool _contextInitialized;
    /// <summary>
    /// True only between a successful ma_device_start and StopPlaybackDevice; Play and teardown
    /// both check it.
    /// </summary>
    private bool _deviceStarted;
    private bool _disposed;

    /// <summary>
    /// Raised by LoadSound before a load starts, after the samples are cached, and when loading
    /// throws.
    /// </summary>
    private EventHandler<SoundEffectEventArgs<TSound>>? SoundLoading;
    private EventHandler<SoundEffectEventArgs<TSound>>? SoundLoaded;
    private EventHandler<SoundEffectErrorEventArgs<TSound>>? SoundLoadError;

    /// <summary>
    /// _soundMappings holds the registered sources, and _loadedSounds caches their samples until
    /// UnloadAllSounds clears it.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<TSound, SoundSource> _soundMappings = new();
    private readonly System.Collections.Concurrent.ConcurrentDictionary<TSound, LoadedSound> _loadedSounds = new();
    private string _selectedDeviceId = string.Empty;
    /// <summary>
    /// Scratch buffer sized for the requested 960-frame period of mono floats; the callback
    /// replaces it if the device asks for more frames.
    /// </summary>
    private float[] _playbackCallbackBuffer = new float[960];

    /// <summary>
    /// Initializes a new instance of the <see cref="SoundEffectPlayer{TSound}"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    public SoundEffectPlayer(ILogger? logger = null)
    {
        _logger = logger;
        _playbackSource = new SoundEffectPlaybackSource();
        // Context setup failures are logged rather than thrown, so construction always completes,
        // and later calls see _contextInitialized as false.
        InitializeAudioContext();
    }

    /// <summary>
    /// Registers a mapping from a sound to its audio source.
    /// </summary>
    /// <param name="sound">The sound to register.</param>
    /// <param name="source">The audio source.</param>
    public void RegisterSound(TSound sound, SoundSource source)
    {
        ArgumentNullException.ThrowIfNull(source);
        // Replaces any earlier source for this sound, but samples already in _loadedSounds stay
        // cached, so Play keeps using them until UnloadAllSounds is called.
        _soundMappings[sound] = source;
        _logger?.LogDebug("Registered sound {Sound} from {Source}", sound, source);
    }

    /// <summary>
    /// Registers multiple sound mappings at once.
    /// </summary>
    /// <param name="mappings">The mappings to register.</param>
    public void RegisterSounds(IDictionary<TSound, SoundSource> mappings)
    {
        ArgumentNullException.ThrowIfNull(mappings);
        foreach (var (sound, source) in mappings)
        {
            // Each entry goes through RegisterSound, so a null source throws partway through and
            // leaves the earlier entries registered.
            RegisterSound(sound, source);
        }
    }

    /// <summary>
    /// Plays a sound.
    /// </summary>
    /// <param name="sound">The sound to play.</param>
    /// <param name="loop">Whether to loop the playback.</param>
    public void Play(TSound sound, bool loop = false)
    {
        // Checked first, so nothing is loaded while no device is running.
        if (!_deviceStarted)
        {
            _logger?.LogWarning("Cannot play sound {Sound}: no playback device is active", sound);
            return;
        }

        if (!_soundMappings.TryGetValue(sound, out var source))
        {
            _logger?.LogWarning("Cannot play sound {Sound}: no source registered", sound);
            return;
        }

        // Load the sound if not already loaded
        if (!_loadedSounds.TryGetValue(sound, out var loadedSound) || !loadedSound.IsLoaded)
        {
            // LoadSound catches its own exceptions, so success is detected by looking in the cache
            // again.
            LoadSound(sound, source);
            if (!_loadedSounds.TryGetValue(sound, out loadedSound) || !loadedSound.IsLoaded)
            {
                _logger?.LogError("Failed to load sound {Sound} for playback", sound);
                return;
            }
        }

        _playbackSource.Play(loadedSound.Samples, loop);
        _logger?.LogDebug("Playing sound {Sound} (loop: {Loop})", sound, loop);
    }

    /// <summary>
    /// Stops all currently playing sound effects.
    /// </summary>
    public void StopAll()
    {
        _playbackSource.StopAll();
        _logger?.LogDebug("Stopped all sound effects");
    }

    /// <summary>
    /// Unloads all loaded sounds to free memory.
    /// </summary>
    public void UnloadAllSounds()
    {
        // Only the cached samples are dropped; registrations remain, so the next Play of a sound
        // loads it again from its source.
        _loadedSounds.Clear();
        _logger?.LogDebug("Unloaded all sounds");
    }

    /// <summary>
    /// Gets the available audio playback devices.
    /// </summary>
    /// <returns>List of audio playback devices.</returns>
    public List<AudioDeviceInfo> GetAvailablePlaybackDevices()
    {
        if (!_contextInitialized)
        {
            return [];
        }

        // Capture devices from the second out parameter are discarded.
        var result = MiniAudioNative.ma_context_get_devices(_context, out var playbackDevices, out _);
        if (result != ma_result.success || playbackDevices is null)
        {
            _logger?.LogWarning("Failed to enumerate playback devices: {Result}", result);
            return [];
        }

        // IDs are built the same way as in SetPlaybackDevice, so any Id returned here can be
        // passed back to select that device.
        return playbackDevices
            .Select(d => new AudioDeviceInfo(
                d.deviceInfo.id.GetDeviceIdString(_backend),
                d.deviceInfo.GetName(),
                d.deviceInfo.isDefault != 0,
                AudioDeviceType.Playback))
            .ToList();
    }

    /// <summary>
    /// Sets the audio playback device to use.
    /// </summary>
    /// <param name="deviceId">The device ID to use, or null for default device.</param>
    /// <returns>True if the device was successfully set and started; otherwise, false.</returns>
    public bool SetPlaybackDevice(string? deviceId)
    {
        if (!_contextInitialized)
        {
            _logger?.LogWarning("Cannot set playback device: audio context not initialized");
            return false;
        }

        // Any running device is torn down first, so if this call fails no device is left running
        // and Play warns until a later call succeeds.
        StopPlaybackDevice();

        try
        {
            // Initialize playback device handle
            _playbackDevice = new ma_device_ptr(allocate: true);
            if (_playbackDevice.pointer == IntPtr.Zero)
            {
                _logger?.LogError("Failed to allocate playback device");
                return false;
            }

            // Create delegate
            _deviceCallback = PlaybackDeviceCallback;

            // Configure device
            var deviceConfig = MiniAudioNative.ma_device_config_init(ma_device_type.playback);

            // Resolve device ID if specified
            if (!string.IsNullOrEmpty(deviceId))
            {
                // If enumeration fails, the requested ID is ignored and pDeviceID stays unset, so
                // MiniAudio opens its default device.
                if (MiniAudioNative.ma_context_get_devices(_context, out var playbackDevices, out _) == ma_result.success
                    && playbackDevices is not null)
                {
                    var deviceInfo = playbackDevices.FirstOrDefault(d => d.deviceInfo.id.GetDeviceIdString(_backend) == deviceId);
                    // A zero pDeviceId pointer on the result is taken to mean that no enumerated
                    // device matched the requested ID.
                    if (deviceInfo.pDeviceId.pointer == IntPtr.Zero)
                    {
                        _logger?.LogError("No playback device found for ID: {DeviceId}", deviceId);
                        _playbackDevice.Free();
                        return false;
                    }
                    deviceConfig.playback.pDeviceID = deviceInfo.pDeviceId;
                }
            }

            // One channel of f32 is what the callback relies on: it copies exactly frameCount
            // floats, one per frame.
            deviceConfig.playback.format = ma_format.f32;
            deviceConfig.playback.channels = 1;
            deviceConfig.sampleRate = 48000;
            deviceConfig.periodSizeInFrames = 960; // 20ms at 48kHz
            deviceConfig.SetDataCallback(_deviceCallback);

            // On failure the handle memory is freed, and _deviceStarted stays false, so
            // StopPlaybackDevice will not touch it.
            var result = MiniAudioNative.ma_device_init(_context, ref deviceConfig, _playbackDevice);
            if (result != ma_result.success)
            {
                _logger?.LogError("Failed to initialize playback device: {Result}", result);
                _playbackDevice.Free();
                return false;
            }

            // Start device
            result = MiniAudioNative.ma_device_start(_playbackDevice);
            if (result != ma_result.success)
            {
                _logger?.LogError("Failed to start playback device: {Result}", result);
                // Start failed after a successful init, so the device is uninitialized before its
                // memory is freed.
                MiniAudioNative.ma_device_uninit(_playbackDevice);
                _playbackDevice.Free();
                return false;
            }

            // Set only after the device has started, so Play proceeds only when audio can actually
            // be heard.
            _deviceStarted = true;
            _selectedDeviceId = deviceId ?? string.Empty;
            _logger?.LogInformation("Playback device set: {DeviceId}", string.IsNullOrEmpty(deviceId) ? "Default" : deviceId);
            return true;
        }
        catch (Exception ex)
        {
            // Unexpected exceptions are logged and reported as false rather than rethrown.
            _logger?.LogError(ex, "Failed to set playback device");
            return false;
        }
    }

    /// <summary>
    /// Stops the current playback device.
    /// </summary>
    public void StopPlaybackDevice()
    {
        if (!_deviceStarted)
        {
            return;
        }

        try
        {
            // Stop, then uninit, then free: the callback has to stop before the device it runs on
            // is released.
            MiniAudioNative.ma_device_stop(_playbackDevice);
            MiniAudioNative.ma_device_uninit(_playbackDevice);
            _playbackDevice.Free();
            _deviceStarted = false;
            _selectedDeviceId = string.Empty;
            _logger?.LogInformation("Playback device stopped");
        }
        catch (Exception ex)
        {
            // If a step throws, _deviceStarted stays true, so a later call runs the whole sequence
            // again.
            _logger?.LogError(ex, "Failed to stop playback device");
        }
    }

    private unsafe void InitializeAudioContext()
    {
        try
        {
            // Initialize logging
            _logHandle = new ma_log_ptr(allocate: true);
            // A log init failure is only a warning; the callback is still registered and the
            // handle is still given to the context.
            var result = MiniAudioNative.ma_log_init(_logHandle);
            if (result != ma_result.success)
            {
                _logger?.LogWarning("Failed to initialize MiniAudio logging");
            }

            _logCallback = LogCallback;
            var logCallbackStruct = default(ma_log_callback);
            logCallbackStruct.SetLogCallback(_logCallback);
            // Routes MiniAudio's own messages into LogCallback, which maps them onto ILogger
            // levels.
            MiniAudioNative.ma_log_register_callback(_logHandle, logCallbackStruct);

            // Initialize context
            _context = new ma_context_ptr(allocate: true);
            var contextConfig = MiniAudioNative.ma_context_config_init();
            contextConfig.pLog = _logHandle;

            // An empty backend list lets MiniAudio try its default backends in order.
            result = MiniAudioNative.ma_context_init([], ref contextConfig, _context);
            if (result != ma_result.success)
            {
                _logger?.LogError("Failed to initialize MiniAudio context: {Result}", result);
                // Returning here leaves _contextInitialized false, so enumeration and device
                // selection refuse to run.
                return;
            }

            unsafe
            {
                if (_context.pointer != IntPtr.Zero)
                {
                    // Reads the backend field directly from the native ma_context struct, which
                    // MiniAudio fills in during init.
                    var contextStruct = (ma_context*)_context.pointer;
                    _backend = contextStruct->backend;
                }
            }

            _contextInitialized = true;
            _logger?.LogInformation("SoundEffectPlayer initialized successfully using backend: {Backend}", _backend);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to initialize audio context");
        }
    }

    private void LoadSound(TSound sound, SoundSource source)
    {
        try
        {
            SoundLoading?.Invoke(this, new SoundEffectEventArgs<TSound>(sound));
            _logger?.LogDebug("Loading sound {Sound} from {Source}", sound, source);

            // Loads the whole sound as float samples; caching the array lets later plays skip
            // loading.
            var samples = source.Load();
            var loadedSound = new LoadedSound(samples);
            // Cached only when Load returns without throwing. A null result throws in LoadedSound
            // and counts as a failure, so Play logs an error and each later Play tries again.
            _loadedSounds[sound] = loadedSound;

            SoundLoaded?.Invoke(this, new SoundEffectEventArgs<TSound>(sound));
            _logger?.LogInformation("Loaded sound {Sound} ({SampleCount} samples)", sound, samples.Length);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Failed to load sound {Sound}", sound);
            SoundLoadError?.Invoke(this, new SoundEffectErrorEventArgs<TSound>(sound, ex));
        }
    }

    /// <summary>
    /// Runs on MiniAudio's audio thread once per period and fills the device's output buffer with
    /// the next frameCount mixed samples.
    /// </summary>
    private void PlaybackDeviceCallback(ma_device_ptr pDevice, IntPtr pOutput, IntPtr pInput, uint frameCount)
    {
        if (pOutput == IntPtr.Zero || frameCount == 0)
        {
            return;
        }

        try
        {
            // The buffer only grows: a 1024-frame request replaces the 960-float buffer, and later
            // 960-frame requests use the first 960 floats of the larger one.
            if (_playbackCallbackBuffer.Length < frameCount)
            {
                _playbackCallbackBuffer = new float[frameCount];
            }

            // Only the first frameCount floats are mixed and copied, because the buffer may be
            // longer than this period.
            _playbackSource.GetAudioFrame(_playbackCallbackBuffer.AsSpan(0, (int)frameCount));
            Marshal.Copy(_playbackCallbackBuffer, 0, pOutput, (int)frameCount);
        }
        catch (Exception ex)
        {
            // Exceptions are logged and swallowed so that none propagates back into native code.
            _logger?.LogError(ex, "Error in playback callback");
        }
    }

    private void LogCallback(IntPtr pUserData, uint level, IntPtr pMessage)
    {
        // pMessage is UTF-8 text from MiniAudio; empty messages are dropped.
        var message = MarshalHelper.PtrToStringUTF8(pMessage);
        if (string.IsNullOrEmpty(message))
        {
            return;
        }

        // Trailing line breaks are removed so that each message logs as a single line.
        message = message.TrimEnd('\r', '\n');

        // MiniAudio levels 1 to 3 map to Error, Warning and Information; any other value, such as
        // 4 or 0, logs as Debug.
        var logLevel = level switch
        {
            1 => LogLevel.Error,
            2 => LogLevel.Warning,
            3 => LogLevel.Information,
            _ => LogLevel.Debug
        };

        _logger?.Log(logLevel, "[MiniAudio] {Message}", message);
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // Repeated calls return here, so teardown runs only once.
        if (_disposed)
        {
            return;
        }

        // The mixer is stopped and the device torn down before the context, because the device was
        // created from that context.
        StopAll();
        StopPlaybackDevice();

        if (_contextInitialized)
        {
            MiniAudioNative.ma_context_uninit(_context);
            _context.Free();
            _contextInitialized = false;
        }

        // The log is released last because the context was configured to write to it.
        if (_logHandle.pointer != IntPtr.Zero)
        {
            MiniAudioNative.ma_log_uninit(_logHandle);
            _logHandle.Free();
        }

        _disposed = true;
        _logger?.LogInformation("SoundEffectPlayer disposed");
    }

    /// <summary>
    /// Represents a loaded sound with its PCM data.
    /// </summary>
    private class LoadedSound(float[] samples)
    {
        /// <summary>
        /// A null sample array throws here, which LoadSound catches as a load failure.
        /// </summary>
        public float[] Samples { get; } = samples ?? throw new ArgumentNullException(nameof(samples));
        public bool IsLoaded => true; // Always true since we load immediately
    }
}

/// <summary>
/// Event arguments for sound effect events.
/// </summary>
public class SoundEffectEventArgs<TSound> : EventArgs
    where TSound : struct, Enum
{
    private readonly TSound _sound;

    public SoundEffectEventArgs(TSound sound)
    {
        _sound = sound;
    }
}

/// <summary>
/// Event arguments for error events.
/// </summary>
public class SoundEffectErrorEventArgs<TSound> : SoundEffectEventArgs<TSound>
    where TSound : struct, Enum
{
    private readonly Exception _exception;

    public SoundEffectErrorEventArgs(TSound sound, Exception exception)
        : base(sound)
    {
        _exception = exception ?? throw new ArgumentNullException(nameof(exception));
    }
}
