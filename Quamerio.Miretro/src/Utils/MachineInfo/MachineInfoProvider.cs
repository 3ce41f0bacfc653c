/*
 * Picks the machine-info implementation for the operating system the process runs on, testing
 * Windows, then Linux, then macOS; each call builds a new provider, and any other platform throws
 * NotImplementedException.
 */
using System;
using System.Runtime.InteropServices;

namespace Quamerio.Miretro.Utils.MachineInfo;

internal static class MachineInfoProvider
{
    public static IMachineInfoProvider GetDefaultProvider()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return new Platform.WindowsMachineInfoProvider();
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
        {
            return new Platform.LinuxMachineInfoProvider();
        }

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            return new Platform.MacOsMachineInfoProvider();
        }

        throw new NotImplementedException();
    }
}
