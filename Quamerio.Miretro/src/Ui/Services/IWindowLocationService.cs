using Avalonia.Controls;

namespace Quamerio.Miretro.Ui.Services;

public interface IWindowLocationService
{
    /// <summary>
    /// The signature allows null, and WindowLocationService ignores a null window.
    /// </summary>
    void Restore(Window? window);
    void Update(Window? window);
}
