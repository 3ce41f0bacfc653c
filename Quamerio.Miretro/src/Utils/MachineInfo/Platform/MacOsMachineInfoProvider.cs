/*
 * Reads the Mac's hardware serial number from the IOKit registry and returns it as ASCII bytes, or
 * null when the platform expert device is not found or the serial cannot be converted.
 */
#nullable enable
using System.Runtime.Versioning;
using System.Text;

namespace Quamerio.Miretro.Utils.MachineInfo.Platform;

[SupportedOSPlatform("macos")]
internal sealed class MacOsMachineInfoProvider : IMachineInfoProvider
{
    public byte[]? GetMachineGuid()
    {
        var platformExpert = MacHelpers.IOServiceGetMatchingService(0u,
            MacHelpers.IOServiceMatching("IOPlatformExpertDevice"));

        if (platformExpert != 0)
        {
            try
            {
                using var serialNumberKey = MacHelpers.CFStringCreateWithCString(MacHelpers.CfTypeRef.None,
                    "IOPlatformSerialNumber",
                    MacHelpers.CfStringEncoding.CfStringEncodingAscii);

                var serialNumberCf = MacHelpers.IORegistryEntryCreateCFProperty(platformExpert, serialNumberKey,
                    MacHelpers.CfTypeRef.None, 0);

                var sb = new StringBuilder(64);
                // The conversion returns false if the serial plus its terminator does not fit the
                // 64-character buffer or is not ASCII, and that case falls through to null.
                if (MacHelpers.CFStringGetCString(serialNumberCf, sb, sb.Capacity,
                    MacHelpers.CfStringEncoding.CfStringEncodingAscii))
                {
                    return Encoding.ASCII.GetBytes(sb.ToString());
                }
            }
            finally
            {
                // Runs on every exit from the try, so the matched service is released after a
                // successful return and after a failed conversion alike.
                MacHelpers.IOObjectRelease(platformExpert);
            }
        }

        return null;
    }
}
