using System.Runtime.Versioning;
using System.Text;

namespace Quamerio.Miretro.Utils.MachineInfo.Platform;

[SupportedOSPlatform("linux")]
internal sealed class LinuxMachineInfoProvider : IMachineInfoProvider
{
    /// <summary>
    /// The systemd machine id, or the D-Bus one where systemd has none; null when neither exists.
    /// </summary>
    public byte[]? GetMachineGuid()
    {
        foreach (var path in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
        {
            var id = File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
            if (id.Length > 0)
            {
                return Encoding.UTF8.GetBytes(id);
            }
        }

        return null;
    }
}
