namespace mireTro.Installer.Io;

public static class AppImageLaunchConfigWriter
{
    /// <summary>
    /// File name of the installed Linux client in the app data folder; the running-process guard
    /// looks for the same name.
    /// </summary>
    public const string ClientFileName = "mireTro.AppImage";
}
