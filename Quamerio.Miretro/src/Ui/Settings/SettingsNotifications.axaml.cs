/*
 * Code-behind for an Avalonia user control whose constructor loads its AXAML-defined layout.
 */
using Avalonia.Controls;

namespace Quamerio.Miretro.Ui.Settings
{
    public partial class SettingsNotifications : UserControl
    {
        public SettingsNotifications()
        {
            this.InitializeComponent();
        }
    }
}
