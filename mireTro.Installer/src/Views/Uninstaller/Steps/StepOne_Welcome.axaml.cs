/*
 * Uninstaller welcome-step view that only loads its XAML layout and takes no view model.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace mireTro.Installer.Views.Uninstaller.Steps;

public partial class StepOne_Welcome : UserControl
{
    public StepOne_Welcome()
    {
        InitializeComponent();
    }
}
