/*
 * Holds a raw pointer to a natively allocated miniaudio context. Passing true to the constructor,
 * or calling Allocate, requests the memory, and Allocate reports success as a non-zero pointer.
 * Free releases it and zeroes the field, so a second Free does nothing.
 */
using System.Diagnostics;

namespace MIROLOR.Sdk.Net.Core.Audio.Interop;

[DebuggerDisplay("{pointer}")]
internal struct ma_context_ptr
{
    public IntPtr pointer;

    public ma_context_ptr(bool allocate)
    {
        pointer = IntPtr.Zero;

        if (allocate)
        {
            Allocate();
        }
    }

    public bool Allocate()
    {
        pointer = MiniAudioNative.ma_allocate_type(ma_allocation_type.context);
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
