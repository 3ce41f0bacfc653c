namespace mireTro.Installer.Registry;

/// <summary>
/// Streams a file over HTTP to disk, reporting whole percents when the server sends a length.
/// </summary>
public class Downloader
{
    private static readonly HttpClient s_httpClient = new();

    public async Task BeginDownloadAsync(string url, string file, IProgress<int> progress, CancellationToken cancellationToken)
    {
        // Returning at the headers lets the body stream to disk instead of being buffered whole in
        // memory.
        using var response = await s_httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
        response.EnsureSuccessStatusCode();
        var total = response.Content.Headers.ContentLength ?? 0;

        await using var source = await response.Content.ReadAsStreamAsync(cancellationToken);
        await using var destination = File.Create(file);
        var buffer = new byte[81920];
        long received = 0;
        int read;
        while ((read = await source.ReadAsync(buffer, cancellationToken)) > 0)
        {
            await destination.WriteAsync(buffer.AsMemory(0, read), cancellationToken);
            received += read;
            // Without a Content-Length, total stays 0 and only the final 100 is reported. For
            // example, 40960 of 81920 bytes reports 50.
            if (total > 0)
                progress.Report((int)(received * 100 / total));
        }
        progress.Report(100);
    }
}
