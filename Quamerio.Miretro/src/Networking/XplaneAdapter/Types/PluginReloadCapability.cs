namespace Quamerio.Miretro.Networking.XplaneAdapter.Types;

/// <summary>
/// Whether the simulator's plugin can be reloaded in place, and on which local port.
/// </summary>
public record PluginReloadCapability(
    bool IsSupported,
    int Port,
    int XplaneSdkVersion,
    string? UnavailableReason);
