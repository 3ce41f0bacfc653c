namespace Quamerio.Miretro.Updates;

/// <summary>
/// The user's answer in the update overlay.
/// </summary>
public enum UpdateDialogResult
{
    UpdateNow,
    RemindLater,
    Quit
}
