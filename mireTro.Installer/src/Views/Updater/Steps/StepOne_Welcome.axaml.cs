/*
 * Loads the welcome step's view from its markup and, when a view model is passed in, binds it as
 * the DataContext.
 */
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Rendering;

namespace mireTro.Installer.Views.Updater.Steps;

public partial class StepOne_Welcome : UserControl
{
    public StepOne_Welcome(ViewModels.Updater.Steps.StepOne_WelcomeViewModel viewModel)
    {
        InitializeComponent();
        this.DataContext = viewModel;
    }

    public StepOne_Welcome()
    {
        InitializeComponent();
    }
}
