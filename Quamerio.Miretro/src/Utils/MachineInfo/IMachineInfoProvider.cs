namespace Quamerio.Miretro.Utils.MachineInfo;

internal interface IMachineInfoProvider
{
    /// <summary>
    /// The machine's stable identifier as bytes, or null when it can't be read.
    /// </summary>
    byte[]? GetMachineGuid();
}
