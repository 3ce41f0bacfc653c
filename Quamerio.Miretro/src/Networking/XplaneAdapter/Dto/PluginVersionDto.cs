namespace Quamerio.Miretro.Networking.XplaneAdapter.Dto;

/// <summary>
/// Simulator to client, once per link: the plugin's version and whether it can be reloaded in place.
/// </summary>
public class PluginVersionDto
{
    public string Version { get; set; } = string.Empty;
    public int XplaneSdkVersion { get; set; }
    public bool ReloadSupported { get; set; }
    public string BootId { get; set; } = string.Empty;
    public string PluginPath { get; set; } = string.Empty;
    public string ReloadUnavailableReason { get; set; } = string.Empty;
}
