/*
 * Avalonia user control whose constructor only builds its markup-declared layout.
 */
using Avalonia.Controls;

namespace Quamerio.Miretro.Ui.Update;

public partial class UpdateAvailableOverlayView : UserControl
{
    public UpdateAvailableOverlayView()
    {
        InitializeComponent();
    }
}
