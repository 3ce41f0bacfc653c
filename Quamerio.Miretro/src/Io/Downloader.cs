/*
 * Fetches text or files over HTTP GET with one HttpClient that every instance shares. Both methods
 * check the status before reading the body. The file download streams the body to disk in 80 KB
 * chunks and reports progress as it goes.
 */
namespace Quamerio.Miretro.Io;

/// <summary>
/// HTTP GET through one shared client; a reply that is not 2xx throws with the server's reason.
/// </summary>
public class Downloader : IDownloader
{
    private static readonly HttpClient s_httpClient = new();

    public async Task<string> DownloadStringAsync(string url)
    {
        using var response = await s_httpClient.GetAsync(url);
        await response.ValidateResponseStatus();
        return await response.Content.ReadAsStringAsync();
    }

    public async Task DownloadFileAsync(string url, string path, IProgress<int> percent)
    {
        // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed by
        // the loop below rather than buffered in memory first.
        using var response = await s_httpClient.GetAsync(url, HttpCompletionOption.ResponseHeadersRead);
        await response.ValidateResponseStatus();

        var total = response.Content.Headers.ContentLength;
        await using var source = await response.Content.ReadAsStreamAsync();
        await using var target = File.Create(path);

        var buffer = new byte[81920];
        long received = 0;
        int read;
        while ((read = await source.ReadAsync(buffer)) > 0)
        {
            await target.WriteAsync(buffer.AsMemory(0, read));
            received += read;
            // A missing or zero Content-Length skips reporting. Integer division truncates: 40,960
            // of 163,840 bytes reports 25.
            if (total > 0)
                percent.Report((int)(received * 100 / total.Value));
        }
    }
}
