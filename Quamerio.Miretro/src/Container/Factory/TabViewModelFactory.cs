using Quamerio.Miretro.CommandProcessing;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Sounds;
using Quamerio.Miretro.Ui.Factories;
using Quamerio.Miretro.Ui.MessagesArea;

namespace Quamerio.Miretro.Container.Factory;

/// <summary>
/// Builds each tab's view model with the container's services; a chat tab also gets the
/// callsign it talks to.
/// </summary>
public class TabViewModelFactory : ITabViewModelFactory
{
    private readonly ServiceProvider _serviceProvider;

    internal TabViewModelFactory(ServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
    }

    public MainTabViewModel CreateMainTabViewModel() =>
        new(_serviceProvider.GetService<IDotCommandProcessor>(), _serviceProvider.GetService<ISoundManager>());

    public NotesTabViewModel CreateNotesTabViewModel() => new();

    public ChatTabViewModel CreateChatTabViewModel(string callsign) =>
        new(callsign, _serviceProvider.GetService<INetworkManager>());
}
