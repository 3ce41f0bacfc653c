namespace MIROLOR.Sdk.Net.Core.Audio.Interop;

/// <summary>
/// miniaudio's result codes; 0 is success and every error is negative.
/// </summary>
internal enum ma_result
{
    success = 0,
    error = -1,
}

/// <summary>
/// Backends in miniaudio's own order; the values cross the native boundary.
/// </summary>
internal enum ma_backend
{
    wasapi,
    dsound,
    winmm,
    coreaudio,
    sndio,
    audio4,
    oss,
    pulseaudio,
    alsa,
    jack,
    aaudio,
    opensl,
    webaudio,
    custom,
    @null,
}

internal enum ma_device_type
{
    playback = 1,
    capture = 2,
    duplex = playback | capture,
    loopback = 4,
}

internal enum ma_format
{
    unknown = 0,
    u8 = 1,
    s16 = 2,
    s24 = 3,
    s32 = 4,
    f32 = 5,
}

internal enum ma_share_mode
{
    shared = 0,
    exclusive,
}

internal enum ma_performance_profile
{
    low_latency = 0,
    conservative,
}

internal enum ma_channel_mix_mode
{
    rectangular = 0,
    simple,
    custom_weights,
}

internal enum ma_device_notification_type
{
    started,
    stopped,
    rerouted,
    interruption_began,
    interruption_ended,
    unlocked,
}

/// <summary>
/// The object kinds that the wrapper's ma_allocate_type can allocate.
/// </summary>
internal enum ma_allocation_type
{
    context,
    device,
    log,
}

internal enum ma_wasapi_usage { @default = 0 }

internal enum ma_opensl_stream_type { @default = 0 }

internal enum ma_opensl_recording_preset { @default = 0 }

internal enum ma_aaudio_usage { @default = 0 }

internal enum ma_aaudio_content_type { @default = 0 }

internal enum ma_aaudio_input_preset { @default = 0 }

internal enum ma_aaudio_allowed_capture_policy { @default = 0 }
