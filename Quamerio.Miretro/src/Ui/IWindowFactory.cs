/*
 * Creates the settings window without callers depending on its concrete type.
 */
using Avalonia.Controls;

namespace Quamerio.Miretro.Ui;

public interface IWindowFactory
{
    Window CreateSettingsWindow();
}
