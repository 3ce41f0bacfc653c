namespace Quamerio.Miretro.Shared.MessageBox;

/// <summary>
/// The set of buttons a message box offers.
/// </summary>
public enum MessageBoxButton
{
    Ok,
    OkCancel,
    YesNo,
}

/// <summary>
/// The button the user chose; None when the box was closed or disposed without an answer.
/// </summary>
public enum MessageBoxResult
{
    None,
    Ok,
    Cancel,
    Yes,
    No,
}
