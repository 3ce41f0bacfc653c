using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace mireTro.Installer.Views.CslInstaller.Steps;

public partial class StepOne_LocateXplane : UserControl
{
    public StepOne_LocateXplane(ViewModels.Updater.Steps.StepTwo_LocateXplaneViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
}
