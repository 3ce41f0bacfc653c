using System.Diagnostics;

namespace MIROLOR.Sdk.Net.Core.Audio.Interop;

/// <summary>
/// Safe, managed wrapper of <c>ma_log_ptr</c>.
/// This struct provides methods to manage the lifecycle of unmanaged log instances
/// used internally by miniaudio via the C API.
/// </summary>
[DebuggerDisplay("{pointer}")]
internal struct ma_log_ptr
{
    public IntPtr pointer;

    /// <summary>
    /// With allocate true, a failed allocation leaves the pointer zero silently.
    /// </summary>
    public ma_log_ptr(bool allocate)
    {
        pointer = IntPtr.Zero;

        if (allocate)
        {
            Allocate();
        }
    }

    /// <summary>
    /// Returns false when native allocation fails; a previous pointer is overwritten without being
    /// freed.
    /// </summary>
    public bool Allocate()
    {
        pointer = MiniAudioNative.ma_allocate_type(ma_allocation_type.log);
        return pointer != IntPtr.Zero;
    }

    /// <summary>
    /// Being a struct, copies share the address, and freeing one copy leaves the others holding a
    /// dangling pointer.
    /// </summary>
    public void Free()
    {
        if (pointer != IntPtr.Zero)
        {
            MiniAudioNative.ma_deallocate_type(pointer);
            pointer = IntPtr.Zero;
        }
    }
}
