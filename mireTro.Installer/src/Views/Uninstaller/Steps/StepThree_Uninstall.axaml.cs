/*
 * Uninstall-step view that loads its XAML layout and can be given a view model to bind.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace mireTro.Installer.Views.Uninstaller.Steps;

public partial class StepThree_Uninstall : UserControl
{
    public StepThree_Uninstall()
    {
        InitializeComponent();
    }

    public StepThree_Uninstall(object viewModel): base()
    {
        InitializeComponent();
        // Any object is accepted, and the layout's bindings resolve against it instead of the
        // parent's data context.
        DataContext = viewModel;
    }
}
