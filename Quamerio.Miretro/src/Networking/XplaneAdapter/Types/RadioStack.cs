namespace Quamerio.Miretro.Networking.XplaneAdapter.Types;

/// <summary>
/// The radio numbers the simulator link uses.
/// </summary>
public enum RadioStack
{
    Com1 = 1,
    Com2 = 2
}
