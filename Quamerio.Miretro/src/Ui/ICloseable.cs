namespace Quamerio.Miretro.Ui;

/// <summary>
/// A window a view model may close without knowing its type.
/// </summary>
public interface ICloseable
{
    void Close();
}
