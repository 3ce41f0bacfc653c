using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;

namespace Quamerio.Miretro.Ui.Startup
{
    public partial class StartupWindow : Window
    {
        // The XAML compiler needs a public parameterless constructor where the root sets x:CompileBindings.
        public StartupWindow() => InitializeComponent();

        /// <summary>
        /// Takes the view model from the caller; it is never disposed here, so the caller must
        /// dispose it.
        /// </summary>
        public StartupWindow(StartupWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
