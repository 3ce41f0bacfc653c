/*
 * Declares the native callback signatures miniaudio calls through function pointers: device audio
 * data, device notifications and log messages, all using the C calling convention.
 */
using System.Runtime.InteropServices;

namespace MIROLOR.Sdk.Net.Core.Audio.Interop;

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void ma_device_data_proc(ma_device_ptr pDevice, nint pOutput, nint pInput, uint frameCount);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void ma_device_notification_proc(ma_device_notification_ptr pNotification);

[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
internal delegate void ma_log_callback_proc(nint pUserData, uint level, nint pMessage);
