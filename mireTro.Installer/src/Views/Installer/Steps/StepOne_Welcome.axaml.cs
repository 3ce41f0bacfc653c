/*
 * Welcome step view for the installer: loads its Avalonia markup and binds to the supplied view
 * model.
 */
using Avalonia.Controls;
using mireTro.Installer.ViewModels.Installer.Steps;

namespace mireTro.Installer.Views.Installer.Steps;

public partial class StepOne_Welcome : UserControl
{
    public StepOne_Welcome(StepOne_WelcomeViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// Builds no markup and sets no DataContext.
    /// </summary>
    public StepOne_Welcome()
    {
    }
}
