/*
 * Avalonia view for an updater step; it loads its markup, then binds the given view model.
 */
using Avalonia.Controls;
using mireTro.Installer.ViewModels.Updater.Steps;

namespace mireTro.Installer.Views.Updater.Steps;

public partial class StepThree_Update : UserControl
{
    public StepThree_Update(StepThree_UpdateViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// Runs no InitializeComponent, so no controls or data context are set.
    /// </summary>
    public StepThree_Update()
    {
    }
}
