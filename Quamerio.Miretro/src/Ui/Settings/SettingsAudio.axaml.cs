/*
 * Avalonia user control whose constructor only loads the layout declared in its paired markup
 * file.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;

namespace Quamerio.Miretro.Ui.Settings
{
    public partial class SettingsAudio : UserControl
    {
        public SettingsAudio()
        {
            this.InitializeComponent();
        }
    }
}
