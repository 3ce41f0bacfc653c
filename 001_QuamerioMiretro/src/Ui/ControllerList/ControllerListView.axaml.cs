using Avalonia.Controls;

namespace Quamerio.Miretro.Ui.ControllerList;

public partial class ControllerListView : UserControl
{
	/// <summary>
	/// The view model is injected rather than built here; DataContext must match the
	/// compiled-binding type ControllerListViewModel.
	/// </summary>
	public ControllerListView(ControllerListViewModel viewModel) {
		InitializeComponent();
		DataContext = viewModel;
	}
}
