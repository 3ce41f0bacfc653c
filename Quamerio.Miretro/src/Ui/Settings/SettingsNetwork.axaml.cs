/*
 * Avalonia user control whose constructor only loads the controls declared in its markup.
 */
using Avalonia.Controls;
using Quamerio.Miretro.Ui.Behaviors;

namespace Quamerio.Miretro.Ui.Settings;

public partial class SettingsNetwork : UserControl
{
    public SettingsNetwork() => InitializeComponent();
}
