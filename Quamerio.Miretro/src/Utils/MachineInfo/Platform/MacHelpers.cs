using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;

namespace Quamerio.Miretro.Utils.MachineInfo.Platform;

/// <summary>
/// The IOKit and CoreFoundation calls that read the platform serial number.
/// </summary>
[SupportedOSPlatform("macos")]
internal static class MacHelpers
{
    private const string IoKit = "/System/Library/Frameworks/IOKit.framework/IOKit";
    private const string CoreFoundation = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

    internal enum CfStringEncoding : uint
    {
        CfStringEncodingAscii = 0x0600
    }

    /// <summary>
    /// An owned CoreFoundation reference, released on Dispose; None is the null reference.
    /// </summary>
    internal sealed class CfTypeRef(IntPtr handle) : IDisposable
    {
        /// <summary>
        /// A single shared instance with a zero handle. Disposing it does nothing, so it can be
        /// passed wherever no reference is wanted.
        /// </summary>
        public static CfTypeRef None { get; } = new(IntPtr.Zero);

        public IntPtr Handle { get; private set; } = handle;

        public void Dispose()
        {
            if (Handle != IntPtr.Zero)
            {
                CFRelease(Handle);
                // Zeroing the handle makes a second Dispose a no-op, so the reference is never
                // released twice.
                Handle = IntPtr.Zero;
            }
        }
    }

    [DllImport(IoKit)]
    public static extern uint IOServiceGetMatchingService(uint mainPort, IntPtr matching);

    [DllImport(IoKit, CharSet = CharSet.Ansi)]
    public static extern IntPtr IOServiceMatching(string name);

    [DllImport(IoKit)]
    public static extern int IOObjectRelease(uint ioObject);

    /// <summary>
    /// The result owns the created property and must be disposed. A zero handle gives a wrapper
    /// whose Dispose does nothing.
    /// </summary>
    public static CfTypeRef IORegistryEntryCreateCFProperty(uint entry, CfTypeRef key, CfTypeRef allocator, uint options) =>
        new(IORegistryEntryCreateCFPropertyNative(entry, key.Handle, allocator.Handle, options));

    /// <summary>
    /// The caller owns the returned string and must dispose it.
    /// </summary>
    public static CfTypeRef CFStringCreateWithCString(CfTypeRef allocator, string value, CfStringEncoding encoding) =>
        new(CFStringCreateWithCStringNative(allocator.Handle, value, encoding));

    /// <summary>
    /// A null reference returns false without calling into CoreFoundation, and the buffer is left
    /// untouched.
    /// </summary>
    public static bool CFStringGetCString(CfTypeRef value, StringBuilder buffer, int bufferSize, CfStringEncoding encoding) =>
        value.Handle != IntPtr.Zero && CFStringGetCStringNative(value.Handle, buffer, bufferSize, encoding);

    [DllImport(IoKit, EntryPoint = "IORegistryEntryCreateCFProperty")]
    private static extern IntPtr IORegistryEntryCreateCFPropertyNative(uint entry, IntPtr key, IntPtr allocator, uint options);

    [DllImport(CoreFoundation, EntryPoint = "CFStringCreateWithCString", CharSet = CharSet.Ansi)]
    private static extern IntPtr CFStringCreateWithCStringNative(IntPtr allocator, string value, CfStringEncoding encoding);

    [DllImport(CoreFoundation, EntryPoint = "CFStringGetCString", CharSet = CharSet.Ansi)]
    [return: MarshalAs(UnmanagedType.U1)]
    private static extern bool CFStringGetCStringNative(IntPtr value, StringBuilder buffer, nint bufferSize, CfStringEncoding encoding);

    [DllImport(CoreFoundation)]
    private static extern void CFRelease(IntPtr value);
}
