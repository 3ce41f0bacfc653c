namespace Quamerio.Miretro.Config;

public interface IAppConfigurationProvider
{
    /// <summary>
    /// Where the remote configuration is read from; set it before Initialize to use another one.
    /// </summary>
    string ConfigurationUrl { get; set; }

    string VersionUrl { get; }
    string TypeCodesUrl { get; }
    string MetarUrl { get; }

    /// <summary>
    /// The sign-in service that issues the network login token.
    /// </summary>
    string AuthUrl { get; }

    /// <summary>
    /// The network server as "host:port".
    /// </summary>
    string NetworkServer { get; }

    /// <summary>
    /// The voice API that the voice SDK connects to; null when the configuration names none.
    /// </summary>
    string? VoiceUrl { get; }

    /// <summary>
    /// Loads the remote configuration; throws when it cannot be read.
    /// </summary>
    Task Initialize();
}
