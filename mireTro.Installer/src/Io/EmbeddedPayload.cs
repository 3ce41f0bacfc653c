namespace mireTro.Installer.Io;

/// <summary>
/// Reads what the build embedded from the payload folder: the version, the release notes, the
/// client package (on Windows a zip of the application folder, on Linux the single executable,
/// on macOS a zip of the .app bundle) and the plugin zip. Each piece is optional; an installer
/// built without one reports it missing where it is needed.
/// </summary>
public static class EmbeddedPayload
{
    private const string Prefix = "mireTro.Installer.Payload.";
    private const string ClientResource = Prefix + "client";
    private const string PluginResource = Prefix + "plugin.zip";

    public static string Version => ReadText(Prefix + "version.txt")?.Trim() ?? string.Empty;

    public static bool HasClient => Exists(ClientResource);

    public static bool HasPlugin => Exists(PluginResource);

    public static string? ReadReleaseNotes() => ReadText(Prefix + "release-notes.md");

    public static Stream OpenClient() => Open(ClientResource, "mireTro client package");

    public static Stream OpenPlugin() => Open(PluginResource, "mireTro plugin package");

    /// <summary>
    /// Copies the stream to the file, reporting whole percents of the stream's length.
    /// </summary>
    public static async Task CopyToFileAsync(Stream source, string destinationPath, IProgress<int> progress)
    {
        var buffer = new byte[81920];
        var total = source.CanSeek ? source.Length : 0;
        long copied = 0;
        var lastPercent = -1;
        await using var destination = File.Create(destinationPath);
        int read;
        while ((read = await source.ReadAsync(buffer)) > 0)
        {
            await destination.WriteAsync(buffer.AsMemory(0, read));
            copied += read;
            var percent = total > 0 ? (int)(copied * 100 / total) : 0;
            if (percent != lastPercent)
            {
                lastPercent = percent;
                progress.Report(percent);
            }
        }
        progress.Report(100);
    }

    private static bool Exists(string name) => typeof(EmbeddedPayload).Assembly.GetManifestResourceInfo(name) != null;

    private static Stream Open(string name, string description)
        => typeof(EmbeddedPayload).Assembly.GetManifestResourceStream(name)
           ?? throw new FileNotFoundException($"This installer does not contain the {description}.", name);

    private static string? ReadText(string name)
    {
        using var stream = typeof(EmbeddedPayload).Assembly.GetManifestResourceStream(name);
        if (stream is null)
            return null;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
