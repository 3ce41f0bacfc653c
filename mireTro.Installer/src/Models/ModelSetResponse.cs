using System.Text.Json.Serialization;

namespace mireTro.Installer.Models;

/// <summary>
/// The JSON field "error_msg" maps to ErrorMsg and "download_url" to DownloadUrl.
/// </summary>
public record ModelSetResponse(
    [property: JsonPropertyName("success")] bool Success,
    [property: JsonPropertyName("error_msg")] string? ErrorMsg,
    [property: JsonPropertyName("download_url")] string? DownloadUrl
);
