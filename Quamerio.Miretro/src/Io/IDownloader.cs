namespace Quamerio.Miretro.Io;

public interface IDownloader
{
    Task<string> DownloadStringAsync(string url);

    /// <summary>
    /// Saves the body at url to path, reporting the percentage done when the size is known.
    /// </summary>
    Task DownloadFileAsync(string url, string path, IProgress<int> percent);
}
