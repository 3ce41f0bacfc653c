/*
 * Sets up one chat tab's message editor and command line once the view loads with a
 * ChatTabViewModel: hyperlinks open on a plain click, scrolling stops at the end of the text, the
 * context menu is removed, and the view model's colorizer is added. Focus that lands in the
 * message area is passed back to the command line. Text selected in the editor is copied by Ctrl+C
 * in the command line or by releasing the right mouse button over the editor. Appearance changes
 * trigger a redraw until the view unloads.
 */
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using AvaloniaEdit;
using AvaloniaEdit.Highlighting;
using AvaloniaEdit.Rendering;
using Quamerio.Miretro.Ui.Behaviors;

namespace Quamerio.Miretro.Ui.MessagesArea;

public partial class ChatTabView : UserControl
{
    public ChatTabView()
    {
        InitializeComponent();

        // Looked up once and captured by the Loaded handler; setup runs only if DataContext is
        // already a ChatTabViewModel when Loaded fires.
        TextEditor? textEditor = this.FindControl<TextEditor>("Messages");
        Loaded += (_, _) =>
        {
            if (DataContext is ChatTabViewModel vm && textEditor != null)
            {
                textEditor.TextArea.Options.AllowScrollBelowDocument = false;
                textEditor.TextArea.Options.EnableHyperlinks = true;
                textEditor.TextArea.Options.RequireControlModifierForHyperlinkClick = false;
                textEditor.TextArea.TextView.LineTransformers.Add(vm.ColorizingTransformer);
                textEditor.TextArea.GotFocus += OnFocus;
                textEditor.ContextMenu = null;
                // Tunnel routing runs this before the editor's own pointer handling, so a
                // right-click copy can mark the event handled.
                textEditor.AddHandler(
                    InputElement.PointerReleasedEvent,
                    OnMessagesPointerReleased,
                    RoutingStrategies.Tunnel);

                AppearanceResources.Changed += OnAppearanceChanged;
            }
        };
        // Pairs with the subscription in Loaded so appearance changes stop reaching a view that
        // has left the tree.
        Unloaded += (_, _) => AppearanceResources.Changed -= OnAppearanceChanged;

        // Attach to the CommandLine's KeyDown in the tunnel phase, before the text box handles the key
        CommandLine.AddHandler(KeyDownEvent, CommandLine_PreviewKeyDown, RoutingStrategies.Tunnel);
    }

    private ChatTabViewModel? ViewModel => DataContext as ChatTabViewModel;

    private void CommandLine_PreviewKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            // The event is not marked handled, so the text box still receives Escape.
            ViewModel?.HandleClearKey();
        }
        else if (e.Key == Key.C && e.KeyModifiers == KeyModifiers.Control)
        {
            // Handle Ctrl+C to copy selected text from AvaloniaEdit
            TextEditor? textEditor = this.FindControl<TextEditor>("Messages");
            // With no selection the key stays unhandled and the text box does its own copy.
            if (textEditor != null && !string.IsNullOrEmpty(textEditor.SelectedText))
            {
                IClipboard? clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
                if (clipboard != null)
                {
                    static Task ClipboardTask(IClipboard cb, string text) => cb.SetTextAsync(text);

                    // The clipboard write is not awaited; the key is marked handled before it
                    // completes.
                    _ = ClipboardTask(clipboard, textEditor.SelectedText);
                }

                e.Handled = true; // Prevent default copy behavior
            }
        }
    }

    private void OnMessagesPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // Right-click to copy whole selection
        if (e.InitialPressMouseButton == MouseButton.Right)
        {
            TextEditor? textEditor = this.FindControl<TextEditor>("Messages");
            if (textEditor != null && !string.IsNullOrEmpty(textEditor.SelectedText))
            {
                TopLevel.GetTopLevel(this)?.Clipboard?.SetTextAsync(textEditor.SelectedText);
                e.Handled = true;
            }
        }
    }

    private void OnFocus(object? sender, GotFocusEventArgs e)
    {
        // Posted so the focus moves after the current focus event has finished, not during it.
        Dispatcher.UIThread.Post(() => CommandLine.Focus());
    }

    private void OnAppearanceChanged()
    {
        TextEditor? textEditor = this.FindControl<TextEditor>("Messages");
        // Redrawing reruns the line transformers, so colors follow the new appearance.
        textEditor?.TextArea.TextView.Redraw();
    }
}
