/*
 * Builds data paths from one static root set by SetAppDataPath; each property recombines that root
 * with a fixed name when read. ResolveWindowsAppDataPath derives a root from a given path,
 * stepping above an Application folder, or falls back to the per-user local application data
 * default.
 */
namespace Quamerio.Miretro.Io;

using System.IO;

public static class PathProvider
{
    public static string AppDataPath => s_appDataPath;

    public static string? LogsFolderPath => Path.Combine(s_appDataPath, "Logs");

    public static string? MiretroConfigFile => Path.Combine(s_appDataPath, "MiretroConfig.json");

    public static string? TypeCodesPath => Path.Combine(s_appDataPath, "TypeCodes.json");
    
    public static string? TypeCodesSerialPath => Path.Combine(s_appDataPath, "TypeCodes.serial");
    
    public static string? SoundsFolderPath => Path.Combine(s_appDataPath, "Sounds");

    public static string PluginsFolderPath => Path.Combine(s_appDataPath, "Plugins");

    public static void SetAppDataPath(string path)
    {
        s_appDataPath = path;
    }

    public static string GetDefaultAppDataPath()
    {
        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "org.quamerio.miretro");
    }

    public static string ResolveWindowsAppDataPath(string? path)
    {
        var defaultPath = GetDefaultAppDataPath();
        if (string.IsNullOrWhiteSpace(path))
        {
            return defaultPath;
        }

        var directoryPath = Path.GetDirectoryName(path) ?? string.Empty;
        // A bare file name has no directory part, so the default is used.
        if (string.IsNullOrWhiteSpace(directoryPath))
        {
            return defaultPath;
        }

        // Example: C:\Apps\Miretro\Application\app.exe has directory ...\Application, so
        // C:\Apps\Miretro is returned; C:\Tools\app.exe returns C:\Tools.
        if (string.Equals(Path.GetFileName(directoryPath), "Application", StringComparison.OrdinalIgnoreCase))
        {
            var rootPath = Path.GetDirectoryName(directoryPath);
            if (!string.IsNullOrWhiteSpace(rootPath))
            {
                return rootPath;
            }
        }

        return directoryPath;
    }

    /// <summary>
    /// Starts empty, so paths read before SetAppDataPath are bare relative names such as Logs.
    /// </summary>
    private static string s_appDataPath = "";
}
