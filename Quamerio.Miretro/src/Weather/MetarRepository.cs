/*
 * Fetches the METAR text for a station over HTTP and returns it to the caller. It builds the
 * request URL from a configured base URL and uses an injected downloader. RequestMetar delegates
 * to DownloadMetar, which logs any exception and returns an empty string instead, so download
 * failures never reach callers. Blank results become a fixed "No METAR found" message, and only
 * non-blank text is published on the shared event bus.
 */
using System;
using System.Threading.Tasks;
using Serilog;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Io;

namespace Quamerio.Miretro.Weather
{
    /// <summary>
    /// Fetches the current METAR for a station from
    /// <see cref="IAppConfigurationProvider.MetarUrl"/>. Publishes the raw result as a
    /// <see cref="MetarReceived"/> event.
    /// </summary>
    public class MetarRepository : IMetarRepository
    {
        private readonly IAppConfigurationProvider _appConfiguration;
        private readonly IDownloader _downloader;

        public MetarRepository(IAppConfigurationProvider appConfiguration, IDownloader downloader)
        {
            _appConfiguration = appConfiguration;
            _downloader = downloader;
        }

        public async Task<string> RequestMetar(string station)
        {
            string? metar = await DownloadMetar(station);
            if (string.IsNullOrWhiteSpace(metar))
                return $"No METAR found for {station}.";

            EventBus.Instance.Publish(new MetarReceived(metar!));
            return metar!;
        }

        private async Task<string?> DownloadMetar(string station)
        {
            try
            {
                long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                // The ts parameter carries the current Unix time in seconds, so the URL changes
                // from one second to the next.
                string url = $"{_appConfiguration.MetarUrl}?id={station}&ts={timestamp}";

                Log.Debug("Downloading METAR {Station} from {Url}", station, url);

                string? output = await _downloader.DownloadStringAsync(url);

                return output;
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Error downloading METAR: {Station}", station);
            }

            // Reached only after an exception. The empty string makes RequestMetar return the
            // not-found message and skip publishing.
            return "";
        }
    }
}
