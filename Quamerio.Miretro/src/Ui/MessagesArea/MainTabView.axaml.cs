/*
 * Shows a message log editor alongside a command line and keeps keyboard focus on the command
 * line. Once loaded with a MainTabViewModel, it configures the editor, attaches the view model's
 * colorizer and subscribes to appearance changes, which trigger a redraw until the control
 * unloads. The editor's selection can be copied with Ctrl+C from the command line or with a
 * right-button release over the editor.
 */
using Avalonia.Controls;
using Avalonia.Input;
using AvaloniaEdit.Document;
using Quamerio.Miretro.Ui.Controls;

namespace Quamerio.Miretro.Ui.MessagesArea;

public partial class MainTabView : UserControl
{
    public MainTabView()
    {
        InitializeComponent();

        var textEditor = this.FindControl<AvaloniaEdit.TextEditor>("Messages");

        Loaded += (_, _) =>
        {
            // Without a MainTabViewModel or the editor, nothing is configured and no appearance
            // subscription is made.
            if (this.DataContext is not MainTabViewModel vm || textEditor is null) return;

            textEditor.TextArea.Options.AllowScrollBelowDocument = false;
            textEditor.TextArea.Options.EnableHyperlinks = true;
            textEditor.TextArea.Options.RequireControlModifierForHyperlinkClick = false;
            textEditor.TextArea.TextView.LineTransformers.Add(vm.ColorizingTransformer);

            // Any focus the editor gains is handed back to the command line.
            textEditor.TextArea.GotFocus += OnFocus;
            textEditor.ContextMenu = null;
            // Tunnel routing lets this handler see the release before the editor does; with the
            // context menu removed, a right-click copies instead.
            textEditor.AddHandler(PointerReleasedEvent, OnMessagesPointerReleased, Avalonia.Interactivity.RoutingStrategies.Tunnel);

            AppearanceResources.Changed += OnAppearanceChanged;
        };

        Unloaded += (_, _) => AppearanceResources.Changed -= OnAppearanceChanged;

        CommandLine.AddHandler(KeyDownEvent, CommandLine_PreviewKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
    }

    private MainTabViewModel? ViewModel => DataContext as MainTabViewModel;

    private void CommandLine_PreviewKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            ViewModel?.HandleClearKey();
        }
        else if (e.Key == Key.C && e.KeyModifiers == KeyModifiers.Control)
        {
            var editor = this.FindControl<AvaloniaEdit.TextEditor>("Messages");
            // With no selection the key event stays unhandled and remains with the command line.
            if (editor is null || string.IsNullOrEmpty(editor.SelectedText))
                return;

            var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
            _ = clipboard?.SetTextAsync(editor.SelectedText);
            e.Handled = true;
        }
    }

    private void OnMessagesPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        if (e.InitialPressMouseButton != MouseButton.Right)
            return;

        var editor = this.FindControl<AvaloniaEdit.TextEditor>("Messages");
        if (editor is null || string.IsNullOrEmpty(editor.SelectedText))
            return;

        var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        clipboard?.SetTextAsync(editor.SelectedText);
        e.Handled = true;
    }

    private void OnFocus(object? sender, Avalonia.Input.GotFocusEventArgs e)
    {
        // Posting defers the focus move until the current focus event has finished.
        Avalonia.Threading.Dispatcher.UIThread.Post(() => CommandLine.Focus());
    }

    private void OnAppearanceChanged()
    {
        // Redrawing makes the line transformers color the text again with the changed appearance
        // resources.
        this.FindControl<AvaloniaEdit.TextEditor>("Messages")?.TextArea.TextView.Redraw();
    }
}
