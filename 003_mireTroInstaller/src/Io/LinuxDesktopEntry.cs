namespace mireTro.Installer.Io;

/// <summary>
/// Entry point kept callable on every platform; the shown body performs no work.
/// </summary>
public static class LinuxDesktopEntry
{
    /// <summary>
    ///     Does nothing.
    /// </summary>
    /// <param name="appImagePath">
    ///     Ignored.
    /// </param>
    public static void CreateOrUpdate(string appImagePath)
    {
    }
}
