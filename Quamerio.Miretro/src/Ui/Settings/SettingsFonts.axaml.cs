using Avalonia.Controls;

namespace Quamerio.Miretro.Ui.Settings;

public partial class SettingsFonts : UserControl
{
    public SettingsFonts()
    {
        InitializeComponent();
    }
}
