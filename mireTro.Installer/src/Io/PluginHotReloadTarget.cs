using mireTro.PluginReload.Net;

namespace mireTro.Installer.Io;

/// <summary>
///     Everything needed to attempt a hot reload, established by probing the running plugin.
/// </summary>
/// <param name="Endpoint">
///     Where the running plugin answered the probe, so the subsequent reload request
///     goes back to the same plugin.
/// </param>
/// <param name="Handshake">
///     The plugin's identity as reported at probe time.
/// </param>
/// <param name="XplaneFolder">
///     The selected installation folder the plugin belongs to.
/// </param>
public sealed record PluginHotReloadTarget(
    PluginEndpoint Endpoint,
    PluginHandshake Handshake,
    string XplaneFolder);
