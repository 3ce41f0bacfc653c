namespace mireTro.PluginReload.Net;

/// <summary>
/// What the running plugin says about itself. BootId changes every time the plugin is loaded, so
/// a new one after a reload request shows that the reload happened.
/// </summary>
public sealed record PluginHandshake(
    string Version,
    int XplaneSdkVersion,
    bool ReloadSupported,
    string? ReloadUnavailableReason,
    string BootId,
    string PluginPath);

/// <summary>
/// The plugin's answer to a reload request.
/// </summary>
public sealed record PluginReloadResponse(bool Accepted, string Message);
