using Avalonia.Controls;
using Quamerio.Miretro.Ui;
using Quamerio.Miretro.Ui.Views;

namespace Quamerio.Miretro.Container.Factory;

/// <summary>
/// Builds windows from the container, so each is a new instance with the shared services.
/// </summary>
public class WindowFactory : IWindowFactory
{
    private readonly ServiceProvider _serviceProvider;

    internal WindowFactory(ServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public Window CreateSettingsWindow() => _serviceProvider.GetService<SettingsWindow>();
}
