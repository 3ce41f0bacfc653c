namespace Quamerio.Miretro.Networking;

/// <summary>
/// Works from events alone; nothing calls it.
/// </summary>
public interface ICtafHandler
{
}
