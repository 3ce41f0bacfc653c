/*
 * Pairs a native miniaudio device info record with a device identifier pointer.
 */
namespace MIROLOR.Sdk.Net.Core.Audio.Interop;

internal record struct MaDeviceInfo
{
    public ma_device_info deviceInfo;
    public ma_device_id_ptr pDeviceId;
}
