using Avalonia.Controls;

namespace Quamerio.Miretro.Ui.MessagesArea;

/// <summary>
/// The messages area of the main window: the tab strip and the selected tab's view.
/// </summary>
public partial class MessagesAreaContent : UserControl
{
    public MessagesAreaContent(MessagesAreaViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
