/*
 * Loads the control's markup when constructed and reacts to taps on child controls bound to a
 * ControllerListEntryViewModel by running that entry's RequestControllerInfoCommand when the
 * command permits it.
 */
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Metadata;
using Avalonia.Styling;
using Avalonia.Xaml.Interactivity;


namespace Quamerio.Miretro.Ui.ControllerList {
    public partial class ControllerGroupView : UserControl {
        public ControllerGroupView() {
            InitializeComponent();
        }

        private void OnControllerDoubleTapped(object? sender, TappedEventArgs e) {
            // Taps on controls bound to any other data context are ignored and stay unhandled.
            if (sender is Control control && control.DataContext is ControllerListEntryViewModel entry) {
                if (entry.RequestControllerInfoCommand.CanExecute(entry)) {
                    entry.RequestControllerInfoCommand.Execute(entry);
                    // The tap is marked handled only after the command runs, so a tap the command
                    // refuses still reaches other handlers.
                    e.Handled = true;
                }
            }
        }
    }
}
