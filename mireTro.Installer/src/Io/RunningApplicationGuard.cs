using System.Diagnostics;

namespace mireTro.Installer.Io;

/// <summary>
/// Polls the process list until neither mireTro nor X-Plane is running, so files are not replaced
/// while either holds them open.
/// </summary>
public static class RunningApplicationGuard
{
    private static readonly string[] s_miretroProcessNames =
    [
        "mireTro",
        "mireTro.exe",
        "mireTro.AppImage",
        "miretro",
    ];

    /// <summary>
    /// Matched as prefixes, so "X-Plane 12.exe" and any longer name starting with "X-Plane" also
    /// count as X-Plane.
    /// </summary>
    private static readonly string[] s_xplaneProcessPrefixes =
    [
        "X-Plane",
        "X-Plane-x86_64",
        "X-Plane.exe",
        "X-Plane 11",
        "X-Plane 11.exe",
        "X-Plane 12",
        "X-Plane 12.exe",
    ];

    public static async Task WaitForBlockingProcessesToExitAsync(
        Action<string> statusChanged,
        string? trackedMiretroAppPath = null,
        bool ignoreXplane = false)
    {
        // Loops with no timeout or cancellation; it returns only once no blocking process is
        // found.
        while (true)
        {
            var running = GetBlockingProcessDisplayNames(ignoreXplane);
            if (running.Count == 0)
            {
                return;
            }

            statusChanged(BuildStatusMessage(running));
            // Waits two seconds between scans and reports the status again on each pass.
            await Task.Delay(TimeSpan.FromSeconds(2));
        }
    }

    private static IReadOnlyList<string> GetBlockingProcessDisplayNames(bool ignoreXplane)
    {
        var currentPid = Environment.ProcessId;
        // A set, so many X-Plane processes still give one "X-Plane" entry in the message.
        var running = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        foreach (var process in Process.GetProcesses())
        {
            try
            {
                // Skips this installer's own process, which may itself be named mireTro.
                if (process.Id == currentPid)
                {
                    continue;
                }

                var identifiers = GetProcessIdentifiers(process).ToArray();

                if (identifiers.Any(IsMiretro))
                {
                    running.Add("mireTro");
                    // A process that matches mireTro is not checked against the X-Plane prefixes.
                    continue;
                }

                if (!ignoreXplane && identifiers.Any(IsXplane))
                {
                    running.Add("X-Plane");
                }
            }
            catch
            {
            }
            finally
            {
                process.Dispose();
            }
        }

        // Sorted so the message text stays stable between polls, e.g. "X-Plane and mireTro" gives
        // "Please close X-Plane and mireTro. Installation will continue automatically once they are
        // closed."
        return running.OrderBy(name => name, StringComparer.OrdinalIgnoreCase).ToArray();
    }

    private static bool IsMiretro(string processName)
    {
        return s_miretroProcessNames.Any(name => string.Equals(Path.GetFileName(processName), name, StringComparison.OrdinalIgnoreCase));
    }

    private static bool IsXplane(string processName)
    {
        var fileName = Path.GetFileName(processName);
        return s_xplaneProcessPrefixes.Any(prefix => fileName.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
    }

    private static string BuildStatusMessage(IReadOnlyList<string> running)
    {
        var joined = running.Count == 1 ? running[0] : string.Join(" and ", running);
        var closeState = running.Count == 1 ? "it is closed" : "they are closed";

        return $"Please close {joined}. Installation will continue automatically once {closeState}.";
    }

    private static IEnumerable<string> GetProcessIdentifiers(Process process)
    {
        yield return process.ProcessName;

        var path = TryGetMainModuleFileName(process);
        if (!string.IsNullOrWhiteSpace(path))
        {
            yield return path;
        }
    }

    /// <summary>
    /// Reading MainModule can throw for processes of other users or of another bitness; those fall
    /// back to the process name alone.
    /// </summary>
    private static string? TryGetMainModuleFileName(Process process)
    {
        try
        {
            return process.MainModule?.FileName;
        }
        catch
        {
            return null;
        }
    }
}
