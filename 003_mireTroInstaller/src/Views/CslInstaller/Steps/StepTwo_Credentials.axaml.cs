using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using mireTro.Installer.ViewModels.CslInstaller.Steps;

namespace mireTro.Installer.Views.CslInstaller.Steps;

public class StepTwo_Credentials : UserControl {
	/// <summary>
	/// The view model comes in through the constructor and is set as DataContext, which the
	/// compiled bindings on QuamerioCid and QuamerioPassword read.
	/// </summary>
	public StepTwo_Credentials(CslCredentialsViewModel viewModel) {
		InitializeComponent();
		DataContext = viewModel;
	}

	public void InitializeComponent(bool loadXaml = true) {
		if (loadXaml) {
			AvaloniaXamlLoader.Load(this);
		}
	}
}
