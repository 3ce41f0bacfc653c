namespace Quamerio.Miretro.Networking;

/// <summary>
/// The class the container registers for ICtafHandler; nothing asks it to do anything.
/// </summary>
public class CtafHandler : ICtafHandler
{
}
