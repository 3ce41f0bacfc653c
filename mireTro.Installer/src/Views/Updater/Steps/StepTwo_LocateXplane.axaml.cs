/*
 * Avalonia view for one updater step, bound to the view model passed to its constructor.
 */
using Avalonia.Controls;
using mireTro.Installer.ViewModels.Updater.Steps;

namespace mireTro.Installer.Views.Updater.Steps;

public partial class StepTwo_LocateXplane : UserControl
{
    public StepTwo_LocateXplane(StepTwo_LocateXplaneViewModel locateXplaneViewModel)
    {
        InitializeComponent();
        // Assigned after InitializeComponent, once the markup's controls exist to bind against it.
        DataContext = locateXplaneViewModel;
    }

    public StepTwo_LocateXplane()
    {
    }
}
