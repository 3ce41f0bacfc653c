using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using mireTro.Installer.ViewModels.CslInstaller.Steps;

namespace mireTro.Installer.Views.CslInstaller.Steps;

public partial class StepTwo_Credentials : UserControl {
	/// <summary>
	/// The view model comes in through the constructor and is set as DataContext, which the
	/// compiled bindings on QuamerioCid and QuamerioPassword read.
	/// </summary>
	public StepTwo_Credentials(CslCredentialsViewModel viewModel) {
		InitializeComponent();
		DataContext = viewModel;
	}

	// This constructor is needed for XAML compilation
	public StepTwo_Credentials() { }
}
