/*
 * Uninstaller finish-step view that loads its XAML layout, optionally binding a supplied view
 * model.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace mireTro.Installer.Views.Uninstaller.Steps;

public partial class StepFour_Finish : UserControl
{
    public StepFour_Finish()
    {
        InitializeComponent();
    }

    public StepFour_Finish(object viewModel) : base()
    {
        InitializeComponent();
        // Replaces the data context the control would otherwise inherit from its parent.
        DataContext = viewModel;
    }
}
