/*
 * Downloads the remote configuration JSON from ConfigurationUrl when Initialize is awaited, then
 * answers every URL and server property from that one cached record.
 */
using System.Text.Json;
using Serilog;
using Quamerio.Miretro.Io;

namespace Quamerio.Miretro.Config;

public class AppConfigurationProvider : IAppConfigurationProvider
{
    public const string DefaultConfigurationUrl = "https://data.quamerio.net/miretro/configuration.json";

    private readonly IDownloader _downloader;
    private AppConfiguration? _configuration;

    public AppConfigurationProvider(IDownloader downloader)
    {
        _downloader = downloader;
    }

    public string ConfigurationUrl { get; set; } = DefaultConfigurationUrl;

    public string VersionUrl => Configuration.VersionUrl;

    public string TypeCodesUrl => Configuration.TypeCodesUrl;

    public string MetarUrl => Configuration.Status.MetarUrl;

    public string AuthUrl => Configuration.Status.AuthUrl;

    public string NetworkServer => Configuration.Status.NetworkServer;

    public string? VoiceUrl => Configuration.Status.VoiceUrl;

    /// <summary>
    /// Every URL property reads through here, so reading any of them before Initialize has
    /// completed throws InvalidOperationException.
    /// </summary>
    private AppConfiguration Configuration =>
        _configuration ?? throw new InvalidOperationException("The app configuration has not been loaded.");

    public async Task Initialize()
    {
        Log.Information("Loading app configuration from {Url}", ConfigurationUrl);
        var json = await _downloader.DownloadStringAsync(ConfigurationUrl);
        // A JSON literal null deserializes to null and becomes ApplicationException; a download or
        // parse error propagates unchanged and leaves any earlier configuration in place.
        _configuration = JsonSerializer.Deserialize(json, SourceGenerationContext.NewDefault.AppConfiguration)
                         ?? throw new ApplicationException("Failed to deserialize app configuration.");
    }
}
