/*
 * Creates the messages area's tab view models, including a chat tab per callsign.
 */
using Quamerio.Miretro.Ui.MessagesArea;

namespace Quamerio.Miretro.Ui.Factories;

public interface ITabViewModelFactory
{
    MainTabViewModel CreateMainTabViewModel();
    NotesTabViewModel CreateNotesTabViewModel();
    ChatTabViewModel CreateChatTabViewModel(string callsign);
}
