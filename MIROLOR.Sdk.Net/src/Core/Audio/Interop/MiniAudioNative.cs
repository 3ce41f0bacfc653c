/*
 * Declares a managed copy of miniaudio's device configuration struct, extern bindings to the
 * native miniaudio library, and small marshalling helpers. A caller gets a config from
 * ma_device_config_init, sets its callbacks through the delegate-to-pointer setters, and passes it
 * by reference to ma_device_init. A context is created with ma_context_init before devices are
 * listed or opened. The managed overloads turn arrays and out parameters into the pointer forms
 * the native exports take. These structs cross the native boundary by value and by reference, so
 * their field order and widths must match the native layout.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MIROLOR.Sdk.Net.Core.Audio.Interop;

/// <summary>
/// Contains struct and enumeration definitions missing in miniaudio.h.
/// </summary>
internal struct ma_device_config
{
    /// <summary>
    /// Fields are laid out in declaration order, so reordering them or changing a field's type
    /// would shift every later offset that native code reads.
    /// </summary>
    public ma_device_type deviceType;
    public uint sampleRate;
    public uint periodSizeInFrames;
    public uint periodSizeInMilliseconds;
    public uint periods;
    public ma_performance_profile performanceProfile;
    /// <summary>
    /// These flags are single bytes, while the flags in the nested structs are uint. Each width has
    /// to match the native field, or every later field is misread.
    /// </summary>
    public byte noPreSilencedOutputBuffer;
    public byte noClip;
    public byte noDisableDenormals;
    public byte noFixedSizedCallback;
    /// <summary>
    /// The callbacks are stored as raw function pointers. Set them through SetDataCallback and
    /// SetNotificationCallback instead of assigning a delegate directly.
    /// </summary>
    public nint dataCallback;
    public nint notificationCallback;
    public nint stopCallback;
    public nint pUserData;
    public ma_resampler_config resampling;
    public playback_info playback;
    public capture_info capture;
    public wasapi_info wasapi;
    public alsa_info alsa;
    public pulse_info pulse;
    public coreaudio_info coreaudio;
    public opensl_info opensl;
    public aaudio_info aaudio;

    public void SetDataCallback(ma_device_data_proc dataCallback)
    {
        // A pointer from Marshal.GetFunctionPointerForDelegate does not keep its delegate alive.
        // The caller must hold the delegate for as long as the device can call it, or the pointer
        // dangles after a garbage collection. A null delegate stores a zero pointer.
        this.dataCallback = MarshalHelper.GetFunctionPointerForDelegate(dataCallback);
    }

    public void SetNotificationCallback(ma_device_notification_proc notificationCallback)
    {
        this.notificationCallback = MarshalHelper.GetFunctionPointerForDelegate(notificationCallback);
    }

    internal struct aaudio_info
    {
        public ma_aaudio_usage usage;
        public ma_aaudio_content_type contentType;
        public ma_aaudio_input_preset inputPreset;
        public ma_aaudio_allowed_capture_policy allowedCapturePolicy;
        public uint noAutoStartAfterReroute;
        public uint enableCompatibilityWorkarounds;
        public uint allowSetBufferCapacity;
    }

    internal struct alsa_info
    {
        public uint noMMap;
        public uint noAutoFormat;
        public uint noAutoChannels;
        public uint noAutoResample;
    }

    internal struct capture_info
    {
        public ma_device_id_ptr pDeviceID;
        public ma_format format;
        public uint channels;
        public ma_channel_ptr pChannelMap;
        public ma_channel_mix_mode channelMixMode;
        public uint calculateLFEFromSpatialChannels;
        public ma_share_mode shareMode;
    }

    internal struct coreaudio_info
    {
        public uint allowNominalSampleRateChange;
    }

    internal struct opensl_info
    {
        public ma_opensl_stream_type streamType;
        public ma_opensl_recording_preset recordingPreset;
        public uint enableCompatibilityWorkarounds;
    }

    internal struct playback_info
    {
        public ma_device_id_ptr pDeviceID;
        public ma_format format;
        public uint channels;
        public ma_channel_ptr pChannelMap;
        public ma_channel_mix_mode channelMixMode;
        public uint calculateLFEFromSpatialChannels;
        public ma_share_mode shareMode;
    }

    internal struct pulse_info
    {
        /// <summary>
        /// Stream names are kept as raw pointers, so the memory they point to must stay valid for
        /// as long as this config is in use.
        /// </summary>
        public nint pStreamNamePlayback;
        public nint pStreamNameCapture;
        public int channelMap;
    }

    internal struct wasapi_info
    {
        public ma_wasapi_usage usage;
        public byte noAutoConvertSRC;
        public byte noDefaultQualitySRC;
        public byte noAutoStreamRouting;
        public byte noHardwareOffloading;
        public uint loopbackProcessID;
        public byte loopbackProcessExclude;
    }
}

/// <summary>
/// Raw extern bindings, plus managed overloads that pin arrays and fill out parameters before
/// calling them.
/// </summary>
internal static class MiniAudioNative
{
    /// <summary>
    /// Every binding uses the Cdecl convention and the library name "miniaudio". The runtime adds
    /// the platform's file prefix and extension.
    /// </summary>
    [DllImport("miniaudio", EntryPoint = "ma_allocate_type", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ma_allocate_type(ma_allocation_type type);

    [DllImport("miniaudio", EntryPoint = "ma_deallocate_type", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ma_deallocate_type(nint pData);

    /// <summary>
    /// The config comes back by value, so the managed struct must match the native struct's size
    /// exactly.
    /// </summary>
    [DllImport("miniaudio", EntryPoint = "ma_device_config_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern ma_device_config ma_device_config_init(ma_device_type deviceType);

    /// <summary>
    /// The config is passed by reference, so native code reads the caller's struct in place and
    /// does not get a copy.
    /// </summary>
    [DllImport("miniaudio", EntryPoint = "ma_device_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern ma_result ma_device_init(ma_context_ptr pContext, ref ma_device_config pConfig, ma_device_ptr pDevice);

    [DllImport("miniaudio", EntryPoint = "ma_device_uninit", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ma_device_uninit(ma_device_ptr pDevice);

    [DllImport("miniaudio", EntryPoint = "ma_device_start", CallingConvention = CallingConvention.Cdecl)]
    public static extern ma_result ma_device_start(ma_device_ptr pDevice);

    [DllImport("miniaudio", EntryPoint = "ma_device_stop", CallingConvention = CallingConvention.Cdecl)]
    public static extern ma_result ma_device_stop(ma_device_ptr pDevice);

    [DllImport("miniaudio", EntryPoint = "ma_get_enabled_backends", CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe ma_result ma_get_enabled_backends(ma_backend* pBackends, nuint backendCap, nuint* pBackendCount);

    [DllImport("miniaudio", EntryPoint = "ma_get_backend_name", CallingConvention = CallingConvention.Cdecl)]
    public static extern nint ma_get_backend_name(ma_backend backend);

    [DllImport("miniaudio", EntryPoint = "ma_context_config_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern ma_context_config ma_context_config_init();

    [DllImport("miniaudio", EntryPoint = "ma_context_init", CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe ma_result ma_context_init(ma_backend* backends, uint backendCount, ma_context_config* pConfig, ma_context_ptr pContext);

    [DllImport("miniaudio", EntryPoint = "ma_context_uninit", CallingConvention = CallingConvention.Cdecl)]
    public static extern ma_result ma_context_uninit(ma_context_ptr pContext);

    [DllImport("miniaudio", EntryPoint = "ma_context_get_devices", CallingConvention = CallingConvention.Cdecl)]
    public static extern unsafe ma_result ma_context_get_devices(
        ma_context_ptr pContext, 
        ma_device_info** ppPlaybackDeviceInfos, uint* pPlaybackDeviceCount, 
        ma_device_info** ppCaptureDeviceInfos, uint* pCaptureDeviceCount);

    /// <summary>
    /// Kept private. The public overload below calls it with null allocation callbacks.
    /// </summary>
    [DllImport("miniaudio", EntryPoint = "ma_log_init", CallingConvention = CallingConvention.Cdecl)]
    private static extern unsafe ma_result ma_log_init(ma_allocation_callbacks* pAllocationCallbacks, ma_log_ptr pLog);

    [DllImport("miniaudio", EntryPoint = "ma_log_uninit", CallingConvention = CallingConvention.Cdecl)]
    public static extern void ma_log_uninit(ma_log_ptr pLog);

    [DllImport("miniaudio", EntryPoint = "ma_log_register_callback", CallingConvention = CallingConvention.Cdecl)]
    public static extern ma_result ma_log_register_callback(ma_log_ptr pLog, ma_log_callback callback);

    /// <summary>
    /// Failure returns an empty dictionary instead of throwing. A name pointer that converts to
    /// null is recorded as "unknown". A backend value that repeats would overwrite the earlier
    /// entry.
    /// </summary>
    public static unsafe Dictionary<ma_backend, string> GetAvailableBackends()
    {
        var availableBackends = new Dictionary<ma_backend, string>();
        // The array length and the backendCap of 15 on the next call must stay equal, because
        // native code fills this array and reports how many entries it wrote.
        var backends = new ma_backend[15];
        fixed (ma_backend* pBackends = backends)
        {
            nuint backendCount;
            var result = ma_get_enabled_backends(pBackends, 15, &backendCount);
            if (result != ma_result.success)
            {
                return new Dictionary<ma_backend, string>();
            }
            for (var n = 0; n < (int)backendCount; n++)
            {
                var backendName = Marshal.PtrToStringAnsi(ma_get_backend_name(backends[n])) ?? "unknown";
                availableBackends[backends[n]] = backendName;
            }
        }
        return availableBackends;
    }

    /// <summary>
    /// A null or empty backend array is sent as a null pointer with count 0. In that case miniaudio
    /// chooses its own backend order.
    /// </summary>
    public static unsafe ma_result ma_context_init(ma_backend[] backends, ref ma_context_config config, ma_context_ptr pContext)
    {
        fixed (ma_context_config* pCfg = &config)
        {
            if (backends != null && backends.Length > 0)
            {
                // Pinning backends[0] would throw on an empty array, which is why the length check
                // comes first.
                fixed (ma_backend* pBackends = &backends[0])
                {
                    return ma_context_init(pBackends, (uint)backends.Length, pCfg, pContext);
                }
            }
            return ma_context_init(null, 0, pCfg, pContext);
        }
    }

    /// <summary>
    /// Either output array stays null if the call fails or reports no devices of that kind, so
    /// callers must check for null. Each entry holds a managed copy of the info struct and a
    /// pointer back into the native array.
    /// </summary>
    public static unsafe ma_result ma_context_get_devices(
        ma_context_ptr pContext,
        out MaDeviceInfo[] ppPlaybackDeviceInfos, 
        out MaDeviceInfo[] ppCaptureDeviceInfos)
    {
        ppPlaybackDeviceInfos = null;
        ppCaptureDeviceInfos = null;
        var playbackDeviceCount = 0u;
        var captureDeviceCount = 0u;
        ma_device_info* playbackDeviceInfos = null;
        ma_device_info* captureDeviceInfos = null;
        var result = ma_context_get_devices(pContext, &playbackDeviceInfos, &playbackDeviceCount, &captureDeviceInfos, &captureDeviceCount);
        if (result != ma_result.success) return result;

        if ((nint)playbackDeviceInfos != 0 && playbackDeviceCount > 0)
        {
            ppPlaybackDeviceInfos = new MaDeviceInfo[playbackDeviceCount];
            for (var n = 0; n < playbackDeviceCount; n++)
            {
                ppPlaybackDeviceInfos[n].deviceInfo = playbackDeviceInfos[n];
                // The id pointer takes the address of the native element, not of the managed copy.
                // This relies on the device id being the first field of ma_device_info, and the
                // pointer lives only as long as the memory the native call returned.
                ppPlaybackDeviceInfos[n].pDeviceId = new ma_device_id_ptr((nint)(&playbackDeviceInfos[n]));
            }
        }

        if ((nint)captureDeviceInfos != 0 && captureDeviceCount > 0)
        {
            ppCaptureDeviceInfos = new MaDeviceInfo[captureDeviceCount];
            for (var n = 0; n < captureDeviceCount; n++)
            {
                ppCaptureDeviceInfos[n].deviceInfo = captureDeviceInfos[n];
                ppCaptureDeviceInfos[n].pDeviceId = new ma_device_id_ptr((nint)(&captureDeviceInfos[n]));
            }
        }

        return result;
    }

    /// <summary>
    /// Passes null allocation callbacks, so miniaudio uses its default allocator.
    /// </summary>
    public static unsafe ma_result ma_log_init(ma_log_ptr pLog)
    {
        return ma_log_init(null, pLog);
    }
}

internal static class MarshalHelper
{
    /// <summary>
    /// A null delegate maps to a zero pointer, so an unset callback reaches native code as null.
    /// </summary>
    public static nint GetFunctionPointerForDelegate<TDelegate>(TDelegate d)
    {
        return d is not null ? Marshal.GetFunctionPointerForDelegate(d) : nint.Zero;
    }

    /// <summary>
    /// Counts bytes up to the first zero terminator, copies them, and decodes them as UTF-8. A zero
    /// pointer returns null. For example, the bytes 'h', 'i', 0 give length 2 and the string "hi".
    /// </summary>
    public static string? PtrToStringUTF8(nint p)
    {
        if (p == nint.Zero) return null;
        var length = 0; while (Marshal.ReadByte(p, length) != 0) length++;
        var buffer = new byte[length]; Marshal.Copy(p, buffer, 0, length);
        return System.Text.Encoding.UTF8.GetString(buffer);
    }
}
