/*
 * Avalonia view for the install step that loads its markup and binds it to a supplied view model.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using mireTro.Installer.ViewModels.Installer.Steps;

namespace mireTro.Installer.Views.Installer.Steps;

public partial class StepFour_Install : UserControl
{
    public StepFour_Install(StepFour_InstallViewModel viewModel)
    {
        InitializeComponent();
        // Assigned after the markup loads, so its bindings resolve against this view model.
        DataContext = viewModel;
    }

    // This constructor is needed for XAML compilation
    public StepFour_Install() { }
}
