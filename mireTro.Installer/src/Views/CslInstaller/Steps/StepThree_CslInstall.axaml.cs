/*
 * Avalonia view for an installer step that loads its XAML layout and binds its controls to the
 * view model it is given.
 */
using Avalonia.Controls;
using mireTro.Installer.ViewModels.Installer.Steps;

namespace mireTro.Installer.Views.CslInstaller.Steps
{
    public partial class StepThree_CslInstall : UserControl
    {
        public StepThree_CslInstall(StepSix_CslViewModel viewModel)
        {
            this.InitializeComponent();
            // Set after InitializeComponent so the bindings from the loaded XAML resolve against
            // this view model.
            this.DataContext = viewModel;
        }

        // This constructor is needed for XAML compilation
        public StepThree_CslInstall() { }
    }
}
