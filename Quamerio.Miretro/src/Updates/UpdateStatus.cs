namespace Quamerio.Miretro.Updates;

public enum UpdateStatus
{
    NoUpdate,
    /// <summary>
    /// UpToDate shares NoUpdate's value, so the two can't be told apart, and one switch can't list
    /// both as cases.
    /// </summary>
    UpToDate = NoUpdate,
    UpdateAvailable,
    MandatoryUpdate
}
