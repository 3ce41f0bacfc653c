/*
 * Keeps the aircraft type list in memory. DownloadTypeCodes fetches it from the configured URL and
 * saves the JSON locally. If the fetch or parse throws, it reads that saved file instead. GetAll
 * returns whatever list the last call left.
 */
using System.Text.Json;
using Serilog;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Io;

namespace Quamerio.Miretro.Networking.TypeCodes;

/// <summary>
/// The aircraft type list, downloaded at start and kept in TypeCodes.json, which is used when the
/// download fails.
/// </summary>
public class TypeCodesDatabase : ITypeCodesDatabase
{
    private readonly IAppConfigurationProvider _appConfigurationProvider;
    private readonly IDownloader _downloader;
    /// <summary>
    /// Stays empty until a download or the saved file yields a list. A failed attempt keeps the
    /// earlier list.
    /// </summary>
    private List<TypeCodeItem> _typeCodes = new();

    public TypeCodesDatabase(IAppConfigurationProvider appConfigurationProvider, IDownloader downloader)
    {
        _appConfigurationProvider = appConfigurationProvider;
        _downloader = downloader;
    }

    public async Task DownloadTypeCodes()
    {
        var path = PathProvider.TypeCodesPath!;
        try
        {
            var json = await _downloader.DownloadStringAsync(_appConfigurationProvider.TypeCodesUrl);
            _typeCodes = JsonSerializer.Deserialize(json, SourceGenerationContext.NewDefault.ListTypeCodeItem) ?? new();
            // This runs only after the JSON parsed, so a response that fails to parse never
            // overwrites the saved copy.
            await File.WriteAllTextAsync(path, json);
            return;
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Error downloading type codes, using the saved list");
        }

        try
        {
            // A missing file leaves the list as it was.
            if (File.Exists(path))
                _typeCodes = JsonSerializer.Deserialize(await File.ReadAllTextAsync(path), SourceGenerationContext.NewDefault.ListTypeCodeItem) ?? new();
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Error reading saved type codes");
        }
    }

    /// <summary>
    /// Returns the held list itself, not a copy. A later call assigns a new list to the field
    /// rather than changing this one.
    /// </summary>
    public IEnumerable<TypeCodeItem> GetAll() => _typeCodes;
}
