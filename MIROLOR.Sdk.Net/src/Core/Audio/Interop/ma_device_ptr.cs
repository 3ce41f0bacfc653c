/*
 * Uses the same allocate-and-free pattern for a native miniaudio device. Allocate reports success
 * as a non-zero pointer. Free deallocates and resets the field to zero, so a repeated Free is a
 * no-op.
 */
namespace MIROLOR.Sdk.Net.Core.Audio.Interop;

internal struct ma_device_ptr
{
    public nint pointer;

    public ma_device_ptr(bool allocate)
    {
        pointer = IntPtr.Zero;

        if (allocate)
        {
            Allocate();
        }
    }

    public bool Allocate()
    {
        pointer = MiniAudioNative.ma_allocate_type(ma_allocation_type.device);
        return pointer != IntPtr.Zero;
    }

    public void Free()
    {
        if (pointer != IntPtr.Zero)
        {
            MiniAudioNative.ma_deallocate_type(pointer);
            pointer = IntPtr.Zero;
        }
    }
}
