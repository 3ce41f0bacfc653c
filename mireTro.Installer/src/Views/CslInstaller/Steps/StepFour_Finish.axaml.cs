/*
 * Code-behind for an Avalonia user control that only loads its markup-defined layout.
 */
using Avalonia.Controls;

namespace mireTro.Installer.Views.CslInstaller.Steps;

public partial class StepFour_Finish : UserControl
{
    public StepFour_Finish()
    {
        InitializeComponent();
    }
}
