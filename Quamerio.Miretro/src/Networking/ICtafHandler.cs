namespace Quamerio.Miretro.Networking;

/// <summary>
/// Registered in the container; nothing calls it.
/// </summary>
public interface ICtafHandler
{
}
