/*
 * Hashes the machine id bytes once with SHA-256, on first read, into lowercase hex; the result is
 * empty when there is no id.
 */
using System.Security.Cryptography;
using Quamerio.Miretro.Utils.MachineInfo;

namespace Quamerio.Miretro.Networking;

public class ClientAuth : IClientAuth
{
    private readonly Lazy<string> _machineId = new(() =>
        MachineInfoProvider.GetDefaultProvider().GetMachineGuid() is { } guid
            ? Convert.ToHexStringLower(SHA256.HashData(guid))
            : string.Empty);

    public string MachineId => _machineId.Value;
}
