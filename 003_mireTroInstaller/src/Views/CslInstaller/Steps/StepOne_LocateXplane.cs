using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace mireTro.Installer.Views.CslInstaller.Steps;

public class StepOne_LocateXplane : UserControl
{
    public StepOne_LocateXplane(ViewModels.Updater.Steps.StepTwo_LocateXplaneViewModel viewModel)
    {
        InitializeComponent();
        DataContext = viewModel;
    }
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.22.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            global::Avalonia.Markup.Xaml.AvaloniaXamlLoader.Load(this);
            return;
        }
    }
}
