/*
 * Avalonia user control whose constructor loads its layout from the paired AXAML markup.
 */
using Avalonia.Controls;

namespace Quamerio.Miretro.Ui.Settings;

public partial class SettingsMiscellaneous : UserControl
{
    public SettingsMiscellaneous()
    {
        InitializeComponent();
    }
}
