/*
 * Loads the panel's markup, then binds its controls to the view model passed in.
 */
using Avalonia.Controls;

namespace Quamerio.Miretro.Ui.RadioPanel
{
    public partial class RadioPanel : UserControl
    {
        public RadioPanel(RadioPanelViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
