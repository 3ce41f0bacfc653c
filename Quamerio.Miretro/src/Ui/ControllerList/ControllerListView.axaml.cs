using Avalonia.Controls;

namespace Quamerio.Miretro.Ui.ControllerList;

public partial class ControllerListView : UserControl
{
	// The XAML compiler needs a public parameterless constructor where the root sets x:CompileBindings.
	public ControllerListView() => InitializeComponent();

	/// <summary>
	/// The view model is injected rather than built here; DataContext must match the
	/// compiled-binding type ControllerListViewModel.
	/// </summary>
	public ControllerListView(ControllerListViewModel viewModel) {
		InitializeComponent();
		DataContext = viewModel;
	}
}
