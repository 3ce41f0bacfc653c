namespace mireTro.Installer.Io;

/// <summary>
/// Writes the desktop menu entry that starts the installed Linux client.
/// </summary>
public static class LinuxDesktopEntry
{
    /// <summary>
    ///     Creates or replaces mireTro.desktop in the user's applications folder
    ///     ($XDG_DATA_HOME/applications, by default ~/.local/share/applications).
    /// </summary>
    /// <param name="appImagePath">
    ///     The installed client executable the entry starts.
    /// </param>
    public static void CreateOrUpdate(string appImagePath)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(EntryPath)!);
        File.WriteAllText(EntryPath,
            "[Desktop Entry]\n" +
            "Type=Application\n" +
            "Name=mireTro\n" +
            "Comment=Flight simulation network client\n" +
            $"Exec=\"{appImagePath}\"\n" +
            "Terminal=false\n" +
            "Categories=Game;Simulation;\n");
    }

    /// <summary>
    ///     Removes the entry, if there is one (uninstall).
    /// </summary>
    public static void Remove() => File.Delete(EntryPath);

    private static string EntryPath
    {
        get
        {
            var dataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            if (string.IsNullOrEmpty(dataHome))
                dataHome = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share");
            return Path.Combine(dataHome, "applications", "mireTro.desktop");
        }
    }
}
