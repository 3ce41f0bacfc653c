// Stands in for the update server: GET /version.json is the version manifest (data/version.json,
// its {base} pointing back here and {installer-sha256} the checksum of the installer file served),
// GET /downloads/mireTro-Installer that installer file: the one the README command publishes
// (artifacts/installer/mireTro-Installer in the working folder or the nearest folder above it),
// or the file that MIRETRO_INSTALLER_FILE names. Without the file the download answers 404.
using System.Security.Cryptography;

namespace Servers;

public static class UpdateRoutes
{
    public static string InstallerFile { get; set; } = Environment.GetEnvironmentVariable("MIRETRO_INSTALLER_FILE") is { Length: > 0 } file
        ? Path.GetFullPath(file)
        : FindPublishedInstaller();

    private static string FindPublishedInstaller()
    {
        var relative = Path.Combine("artifacts", "installer", "mireTro-Installer");
        for (var folder = new DirectoryInfo(Directory.GetCurrentDirectory()); folder is not null; folder = folder.Parent)
        {
            if (File.Exists(Path.Combine(folder.FullName, relative)))
                return Path.Combine(folder.FullName, relative);
        }
        return Path.GetFullPath(relative);
    }

    public static void Map(WebApplication app)
    {
        app.MapGet("/version.json", (HttpRequest request) =>
        {
            var checksum = "";
            if (File.Exists(InstallerFile))
            {
                using var installer = File.OpenRead(InstallerFile);
                checksum = Convert.ToHexStringLower(SHA256.HashData(installer));
            }
            var manifest = File.ReadAllText(Path.Combine(HttpServices.DataFolder, "version.json"))
                .Replace("{base}", $"{request.Scheme}://{request.Host}")
                .Replace("{installer-sha256}", checksum);
            return Results.Text(manifest, "application/json");
        });

        app.MapGet("/downloads/mireTro-Installer", () => File.Exists(InstallerFile)
            ? Results.File(InstallerFile, "application/octet-stream", "mireTro-Installer")
            : Results.NotFound());
    }
}
