/*
 * Reads the Windows MachineGuid registry value and returns it as UTF-8 bytes, or null when the key
 * or value is missing.
 */
#nullable enable
using System.Runtime.Versioning;
using System.Text;

namespace Quamerio.Miretro.Utils.MachineInfo.Platform;

[SupportedOSPlatform("windows")]
internal sealed class WindowsMachineInfoProvider : IMachineInfoProvider
{
    public byte[]? GetMachineGuid()
    {
        // The 64-bit view keeps a 32-bit process from reading a redirected copy.
        using var hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,
            Microsoft.Win32.RegistryView.Registry64);
        using var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
        var value = key?.GetValue("MachineGuid");
        if (value is null)
        {
            return null;
        }

        var guid = (value.ToString() ?? "").Trim().TrimEnd('\0');
        return Encoding.UTF8.GetBytes(guid);
    }
}
