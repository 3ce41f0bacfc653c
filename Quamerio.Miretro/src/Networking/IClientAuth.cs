namespace Quamerio.Miretro.Networking;

public interface IClientAuth
{
    /// <summary>
    /// Identifies this machine in the network login: a hash of its machine id, empty when the
    /// machine has none.
    /// </summary>
    string MachineId { get; }
}
