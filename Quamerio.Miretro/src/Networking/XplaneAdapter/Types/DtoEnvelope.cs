namespace Quamerio.Miretro.Networking.XplaneAdapter.Types;

/// <summary>
/// One message of the simulator link: Type is the class name of the message in Data.
/// </summary>
public class DtoEnvelope
{
    public required string Type { get; init; }
    public object? Data { get; set; }
}
