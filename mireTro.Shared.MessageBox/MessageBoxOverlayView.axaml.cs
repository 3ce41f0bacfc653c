using Avalonia.Controls;

namespace Quamerio.Miretro.Shared.MessageBox;

public partial class MessageBoxOverlayView : UserControl
{
    public MessageBoxOverlayView()
    {
        // Loads the paired XAML; the box shows only while its view model's IsVisible is true.
        InitializeComponent();
    }
}
