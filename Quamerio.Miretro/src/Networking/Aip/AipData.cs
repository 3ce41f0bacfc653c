namespace Quamerio.Miretro.Networking.Aip;

/// <summary>
/// Station data in the app's JSON context; its readers add the members they need.
/// </summary>
public class AipData
{
    public List<AipStation> Stations { get; set; } = new();
}

public class AipStation
{
}
