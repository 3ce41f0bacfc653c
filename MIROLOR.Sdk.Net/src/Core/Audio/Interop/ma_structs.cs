using System.Runtime.InteropServices;
using System.Text;

namespace MIROLOR.Sdk.Net.Core.Audio.Interop;

/// <summary>
/// Field order and sizes follow the native structs (miniaudio 0.11); they cross the boundary by
/// value or through pointers.
/// </summary>
internal struct ma_context_config
{
    public ma_log_ptr pLog;
    public int threadPriority;
    public nuint threadStackSize;
    public nint pUserData;
    public ma_allocation_callbacks allocationCallbacks;
    public nint dsoundHWnd;
    public uint alsaUseVerboseDeviceEnumeration;
    public nint pulseApplicationName;
    public nint pulseServerName;
    public uint pulseTryAutoSpawn;
    public int coreaudioSessionCategory;
    public uint coreaudioSessionCategoryOptions;
    public uint coreaudioNoAudioSessionActivate;
    public uint coreaudioNoAudioSessionDeactivate;
    public nint jackClientName;
    public uint jackTryStartServer;
}

internal struct ma_allocation_callbacks
{
    public nint pUserData;
    public nint onMalloc;
    public nint onRealloc;
    public nint onFree;
}

internal struct ma_resampler_config
{
    public ma_format format;
    public uint channels;
    public uint sampleRateIn;
    public uint sampleRateOut;
    public int algorithm;
    public nint pBackendVTable;
    public nint pBackendUserData;
    public uint linearLpfOrder;
}

internal struct ma_channel_ptr
{
    public nint pointer;
}

/// <summary>
/// The native notification starts with the device pointer, followed by the notification type.
/// </summary>
internal struct ma_device_notification_ptr
{
    public nint pointer;
}

/// <summary>
/// Only the leading backend field of the native context is read.
/// </summary>
internal struct ma_context
{
    public ma_backend backend;
}

/// <summary>
/// A 256-byte union whose meaning depends on the backend that produced it.
/// </summary>
internal unsafe struct ma_device_id
{
    public fixed byte data[256];

    public string GetDeviceIdString(ma_backend backend)
    {
        fixed (byte* p = data)
        {
            return backend switch
            {
                // WASAPI identifies devices by a wide string, DirectSound by a GUID, WinMM by an
                // index; the other backends by a NUL-terminated string.
                ma_backend.wasapi => new string((char*)p),
                ma_backend.dsound => Convert.ToHexString(new ReadOnlySpan<byte>(p, 16)),
                ma_backend.winmm or ma_backend.aaudio or ma_backend.opensl => (*(uint*)p).ToString(),
                _ => Marshal.PtrToStringUTF8((nint)p) ?? string.Empty,
            };
        }
    }
}

internal unsafe struct ma_device_info
{
    public ma_device_id id;
    public fixed byte name[257];
    public uint isDefault;
    public uint nativeDataFormatCount;
    // 64 entries of { format, channels, sampleRate, flags }.
    public fixed uint nativeDataFormats[64 * 4];

    public string GetName()
    {
        fixed (byte* p = name)
        {
            var length = new ReadOnlySpan<byte>(p, 257).IndexOf((byte)0);
            return Encoding.UTF8.GetString(p, length < 0 ? 257 : length);
        }
    }
}
