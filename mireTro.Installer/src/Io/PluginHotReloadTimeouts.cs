using System;

namespace mireTro.Installer.Io;

/// <summary>
///     Timing used when probing and reloading the plugin.
/// </summary>
/// <param name="ProbeRetryWindow">
///     How long to keep asking for a hello after X-Plane launches.
/// </param>
/// <param name="RequestTimeout">
///     How long a reload request is given to be acknowledged.
/// </param>
/// <param name="ReloadTimeout">
///     How long to wait for the plugin to restart.
/// </param>
/// <param name="PollInterval">
///     Delay between attempts while waiting.
/// </param>
public sealed record PluginHotReloadTimeouts(
    TimeSpan ProbeRetryWindow,
    TimeSpan RequestTimeout,
    TimeSpan ReloadTimeout,
    TimeSpan PollInterval)
{
    /// <summary>
    /// Reload waits 90 seconds because X-Plane unloading and loading a plugin can be slow; polling
    /// every 500 ms gives about 20 probes in the 10-second window.
    /// </summary>
    public static PluginHotReloadTimeouts Default { get; } = new(
        ProbeRetryWindow: TimeSpan.FromSeconds(10),
        RequestTimeout: TimeSpan.FromSeconds(10),
        ReloadTimeout: TimeSpan.FromSeconds(90),
        PollInterval: TimeSpan.FromMilliseconds(500));
}
