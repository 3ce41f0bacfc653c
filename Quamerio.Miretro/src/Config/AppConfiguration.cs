namespace Quamerio.Miretro.Config;

/// <summary>
/// The remote configuration document the client reads at start: where its own files are served,
/// and in Status where the network's services are.
/// </summary>
public record AppConfiguration(
    string VersionUrl,
    string TypeCodesUrl,
    QuamerioStatus Status);

public record QuamerioStatus(
    string MetarUrl,
    string AuthUrl,
    string NetworkServer,
    string? VoiceUrl = null);
