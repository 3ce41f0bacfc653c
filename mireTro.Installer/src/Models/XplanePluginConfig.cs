using System.Text.Json;
using System.Text.Json.Serialization;

namespace mireTro.Installer.Models;

/// <summary>
/// The plugin's config.json; only the CSL package list is read, the plugin's other settings are
/// kept as they were.
/// </summary>
public class XplanePluginConfig
{
    public List<CslPackageEntry> CslPackages { get; set; } = [];

    [JsonExtensionData]
    public Dictionary<string, JsonElement>? ExtraData { get; set; }
}

public class CslPackageEntry
{
    public bool Enabled { get; set; }
    public string Path { get; set; } = "";
}
