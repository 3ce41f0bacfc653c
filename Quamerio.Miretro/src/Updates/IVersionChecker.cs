namespace Quamerio.Miretro.Updates;

public interface IVersionChecker
{
    Task<UpdateCheckResult> CheckForUpdatesAsync();
}
