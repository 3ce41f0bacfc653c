/*
 * Decides whether the running mireTro plugin can be updated in place, and performs that reload.
 * TryPrepareAsync probes an endpoint, retrying on timeouts within a window, and returns a target
 * only for a plugin that supports reload, identifies itself and lives under a selected
 * installation's Resources\plugins folder. ReloadAsync sends that target's boot id back to the
 * same endpoint and waits for the plugin to return. It reports the outcome as a result record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Semver;
using Serilog;
using mireTro.PluginReload.Net;

namespace mireTro.Installer.Io;

/// <summary>
///     Decides whether the plugin already running in X-Plane can be updated in place.
/// </summary>
public static class PluginHotReload
{
    /// <summary>
    ///     Pure identity rule: returns the selected installation folder whose plugin
    ///     directory contains <paramref name="pluginFolder" />, compared case-insensitively.
    /// </summary>
    public static string? FindOwningInstallation(
        string pluginFolder,
        IEnumerable<string> xplaneFolders)
    {
        // Ordinal ignore-case is used on every platform, so paths differing only in letter case
        // count as the same folder.
        var comparison = StringComparison.OrdinalIgnoreCase;
        // Both sides go through GetFullPath so relative segments resolve alike before the prefix
        // test.
        var full = Path.GetFullPath(pluginFolder);
        foreach (var folder in xplaneFolders)
        {
            // The root always ends in exactly one separator, so a match needs a whole folder name:
            // with root C:\XP\Resources\plugins\, C:\XP\Resources\plugins\mireTro matches but
            // C:\XP\Resources\pluginsOld\mireTro does not.
            var root = Path.GetFullPath(Path.Combine(folder, "Resources", "plugins"))
                .TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;

            if (full.StartsWith(root, comparison))
                return folder;
        }
        return null;
    }

    /// <summary>
    ///     Probes the known port for a running plugin that can be hot-reloaded and
    ///     still belongs to one of the selected installations. Returns <c>null</c> when
    ///     hot reload is not possible, and the caller falls back to the restart flow.
    /// </summary>
    public static async Task<PluginHotReloadTarget?> TryPrepareAsync(
        PluginEndpoint endpoint,
        IReadOnlyCollection<string> xplaneFolders,
        PluginHotReloadTimeouts? timeouts = null,
        CancellationToken cancellationToken = default)
    {
        timeouts ??= PluginHotReloadTimeouts.Default;
        Log.Information("Checking whether the mireTro plugin at {Endpoint} can be updated in place", endpoint);

        var client = new PluginReloadClient(endpoint);
        // The deadline is checked only when a probe times out, so with defaults (10 s window, 3 s
        // per query, 0.5 s pause) the last query may start just before it and end about 3 s after.
        var deadline = DateTime.UtcNow + timeouts.ProbeRetryWindow;

        PluginHandshake handshake;
        while (true)
        {
            try
            {
                // Filter order matters: a timeout before the deadline retries, one after it falls
                // to the next catch and ends the probe, IO and socket errors end it at once, and
                // other exceptions, including cancellation, propagate.
                handshake = await client.QueryAsync(TimeSpan.FromSeconds(3), cancellationToken)
                    .ConfigureAwait(false);
                break;
            }
            catch (TimeoutException) when (DateTime.UtcNow < deadline)
            {
                // Nothing listening yet — X-Plane may still be starting.
                await Task.Delay(timeouts.PollInterval, cancellationToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is IOException or SocketException or TimeoutException)
            {
                Log.Information(
                    "Plugin hot reload not used: no mireTro plugin answered at {Endpoint} ({Reason})",
                    endpoint, ex.Message);
                return null;
            }
        }

        Log.Information(
            "Plugin at {Endpoint}: version {Version}, X-Plane SDK version {SdkVersion}, "
            + "reload supported: {Supported}, folder {Folder}",
            endpoint, handshake.Version, handshake.XplaneSdkVersion,
            handshake.ReloadSupported, handshake.PluginPath);

        // A plugin that answers but cannot reload also yields null, leaving the caller's restart
        // flow.
        if (!handshake.ReloadSupported)
        {
            Log.Information("Plugin hot reload not used: {Reason}",
                handshake.ReloadUnavailableReason ?? "the plugin does not support it");
            return null;
        }

        // The boot id goes back with the reload request and the path feeds the ownership test
        // below.
        if (string.IsNullOrEmpty(handshake.BootId) || string.IsNullOrEmpty(handshake.PluginPath))
        {
            Log.Warning("Plugin hot reload not used: the plugin did not identify itself");
            return null;
        }

        var owningFolder = FindOwningInstallation(handshake.PluginPath, xplaneFolders);
        if (owningFolder is null)
        {
            Log.Warning(
                "Plugin hot reload not used: the running plugin ({Folder}) is not in a selected X-Plane installation ({Selected})",
                handshake.PluginPath, string.Join(", ", xplaneFolders));
            return null;
        }

        Log.Information("Plugin hot reload will be used for {Xplane}", owningFolder);
        // Keeping the endpoint and handshake lets ReloadAsync address the same plugin that was
        // probed.
        return new PluginHotReloadTarget(endpoint, handshake, owningFolder);
    }

    /// <summary>
    ///     Asks the running plugin to unload and load itself, then waits for it to be back.
    /// </summary>
    public static async Task<PluginHotReloadResult> ReloadAsync(
        PluginHotReloadTarget target,
        string expectedVersion,
        PluginHotReloadTimeouts? timeouts = null,
        CancellationToken cancellationToken = default)
    {
        timeouts ??= PluginHotReloadTimeouts.Default;
        var client = new PluginReloadClient(target.Endpoint);
        // The full reload timeout (90 s by default), shortened only when contact is lost during
        // the request.
        var reloadWait = timeouts.ReloadTimeout;

        try
        {
            var response = await client.RequestReloadAsync(
                target.Handshake.BootId, timeouts.RequestTimeout, cancellationToken).ConfigureAwait(false);
            // A refusal returns at once, without waiting for a restart.
            if (!response.Accepted)
            {
                Log.Warning("The plugin refused to reload: {Message}", response.Message);
                return new PluginHotReloadResult(false, "The plugin declined to reload: " + response.Message);
            }

            Log.Information("Plugin accepted the reload request; waiting for it to start again");
        }
        catch (Exception ex) when (ex is IOException or SocketException or TimeoutException)
        {
            // The plugin may have torn itself down before answering, so check whether it came back.
            Log.Warning(ex, "Lost contact with the plugin while requesting a reload; checking whether it reloaded anyway");
            // Caps the wait at 10 s: the default 90 s becomes 10 s, a configured 5 s stays 5 s.
            reloadWait = TimeSpan.FromSeconds(Math.Min(10, timeouts.ReloadTimeout.TotalSeconds));
        }

        try
        {
            // Reached after an accepted request and after lost contact; only a timeout becomes a
            // failed result.
            var afterReload = await client.WaitForReloadedAsync(
                target.Handshake, reloadWait, timeouts.PollInterval, cancellationToken).ConfigureAwait(false);

            Log.Information(
                "Plugin reload succeeded: version {Version}, boot id {BootId}",
                afterReload.Version, afterReload.BootId);

            // A mismatch is only logged; the result is still a success.
            WarnIfUnexpectedVersion(afterReload.Version, expectedVersion);
            return new PluginHotReloadResult(true, "The mireTro plugin was reloaded.");
        }
        catch (TimeoutException ex)
        {
            Log.Error(ex, "The plugin did not restart after the reload request");
            return new PluginHotReloadResult(
                false,
                "The mireTro plugin did not restart after being reloaded. Please restart X-Plane to finish the update.");
        }
    }

    private static void WarnIfUnexpectedVersion(string reported, string expected)
    {
        if (string.IsNullOrWhiteSpace(expected) || string.IsNullOrWhiteSpace(reported))
            return;

        // Both must parse (any style, at most 1024 characters); ComparePrecedence ignores build
        // metadata, so 1.2.0+abc against 1.2.0 gives no warning while 1.2.1 against 1.2.0 does.
        if (SemVersion.TryParse(reported, SemVersionStyles.Any, out var a, 1024)
            && SemVersion.TryParse(expected, SemVersionStyles.Any, out var b, 1024)
            && SemVersion.ComparePrecedence(a, b) != 0)
        {
            Log.Warning(
                "The reloaded plugin reports version {Reported} but {Expected} was expected",
                reported, expected);
        }
    }
}
