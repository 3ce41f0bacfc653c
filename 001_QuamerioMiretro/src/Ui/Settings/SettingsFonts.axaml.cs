using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace Quamerio.Miretro.Ui.Settings;

public class SettingsFonts : UserControl
{
    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.22.0")]
    internal ComboBox MessagesFontCombo;

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.22.0")]
    internal ComboBox ControllerFontCombo;

    public SettingsFonts()
    {
        InitializeComponent();
    }

    [GeneratedCode("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "11.3.22.0")]
    [ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        };
        MessagesFontCombo = this.FindControl<ComboBox>("MessagesFontCombo");
        ControllerFontCombo = this.FindControl<ComboBox>("ControllerFontCombo");
    }
}
