using Avalonia.Controls;

namespace mireTro.Installer.Views.Installer.Steps;

public partial class StepFive_Credentials : UserControl
{
    public StepFive_Credentials(ViewModels.Installer.Steps.StepFive_CredentialsViewModel viewModel)
    {
        InitializeComponent();
        // The view's compiled bindings read QuamerioId, QuamerioPassword and QuamerioName from this view
        // model.
        DataContext = viewModel;
    }

    public StepFive_Credentials()
    {
    }
}
