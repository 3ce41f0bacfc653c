/*
 * Avalonia control whose constructor loads its markup, then makes the given view model its data
 * context.
 */
using Avalonia.Controls;
using mireTro.Installer.ViewModels.Installer.Steps;

namespace mireTro.Installer.Views.Installer.Steps;

public partial class StepSix_CSL : UserControl
{
	public StepSix_CSL(StepSix_CslViewModel viewModel)
	{
		InitializeComponent();
		DataContext = viewModel;
	}

	public StepSix_CSL()
	{
	}
}
