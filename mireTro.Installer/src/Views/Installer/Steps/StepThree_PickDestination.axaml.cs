/*
 * Avalonia control for the destination step, which uses the view model passed in as its binding
 * context.
 */
#region

using Avalonia.Controls;
using mireTro.Installer.ViewModels.Installer.Steps;

#endregion

namespace mireTro.Installer.Views.Installer.Steps;

public partial class StepThree_PickDestination : UserControl
{
    public StepThree_PickDestination(StepThree_DestinationViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }

    /// <summary>
    /// Loads no markup and leaves DataContext unset.
    /// </summary>
    public StepThree_PickDestination()
    {
    }
}
