/*
 * Avalonia user control whose layout loads from its XAML; the second constructor also binds it to
 * a supplied view model.
 */
using Avalonia.Controls;

namespace mireTro.Installer.Views.Uninstaller.Steps;

public partial class StepTwo_SelectPlugins : UserControl
{
    public StepTwo_SelectPlugins()
    {
        InitializeComponent();
    }

    public StepTwo_SelectPlugins(object viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
