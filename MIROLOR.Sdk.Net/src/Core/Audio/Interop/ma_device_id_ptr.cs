using System.Diagnostics;

namespace MIROLOR.Sdk.Net.Core.Audio.Interop;

/// <summary>
/// Managed wrapper of a pointer to a miniaudio device identifier.
/// </summary>
[DebuggerDisplay("{pointer}")]
internal struct ma_device_id_ptr
{
    /// <summary>
    /// Raw address only; this struct neither owns nor frees the memory.
    /// </summary>
    public nint pointer;

    public ma_device_id_ptr(nint handle)
    {
        pointer = handle;
    }
}
