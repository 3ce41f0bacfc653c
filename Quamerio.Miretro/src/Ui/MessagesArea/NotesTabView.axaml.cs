/*
 * Sets up a messages text editor and a command line. Once loaded with a NotesTabViewModel as data
 * context, it configures the editor, adds the view model's colorizing transformer, and sends
 * editor focus back to the command line. It redraws the editor on appearance changes until
 * unloaded. A tunnelling key handler catches Escape and Ctrl+C before the command line sees them.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using AvaloniaEdit;

namespace Quamerio.Miretro.Ui.MessagesArea;

public partial class NotesTabView : UserControl, IDisposable
{
    public NotesTabView()
    {
        InitializeComponent();

        // The editor is found once and captured by the Loaded handler; if it is null, no editor
        // setup or appearance subscription happens.
        var textEditor = this.FindControl<TextEditor>("Messages");
        Loaded += (_, _) =>
        {
            if (DataContext is not NotesTabViewModel viewModel)
            {
                return;
            }

            if (textEditor != null)
            {
                textEditor.TextArea.Options.AllowScrollBelowDocument = false;
                textEditor.TextArea.Options.EnableHyperlinks = true;
                textEditor.TextArea.Options.RequireControlModifierForHyperlinkClick = false;
                textEditor.TextArea.TextView.LineTransformers.Add(viewModel.ColorizingTransformer);
                textEditor.TextArea.GotFocus += OnFocus;
                AppearanceResources.Changed += OnAppearanceChanged;
            }
        };
        Unloaded += (_, _) =>
        {
            // Removing the handler is harmless even if Loaded never added it.
            AppearanceResources.Changed -= OnAppearanceChanged;
        };

        // Tunnel routing runs this before the command line's own KeyDown handlers, so marking
        // Ctrl+C handled stops them acting on it.
        CommandLine.AddHandler(KeyDownEvent, CommandLine_PreviewKeyDown, RoutingStrategies.Tunnel);
    }

    private NotesTabViewModel? ViewModel => DataContext as NotesTabViewModel;

    public void Dispose()
    {
    }

    /// <summary>
    /// Escape clears the command line. Ctrl+C copies the selected message text
    /// before the command line's own shortcut handling runs.
    /// </summary>
    private void CommandLine_PreviewKeyDown(object? sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            ViewModel?.HandleClearKey();
            return;
        }

        if (e.Key != Key.C || e.KeyModifiers != KeyModifiers.Control)
        {
            return;
        }

        var editor = this.FindControl<TextEditor>("Messages");
        if (editor == null)
        {
            return;
        }

        var selectedText = editor.SelectedText;
        if (string.IsNullOrEmpty(selectedText))
        {
            return;
        }

        var clipboard = TopLevel.GetTopLevel(this)?.Clipboard;
        if (clipboard is not null)
        {
            // The copy is not awaited, and the key is marked handled even when no clipboard is
            // available.
            _ = clipboard.SetTextAsync(selectedText);
        }

        e.Handled = true;
    }

    private void OnFocus(object? sender, GotFocusEventArgs e)
    {
        // Posting defers the move until the current focus change has finished.
        global::Avalonia.Threading.Dispatcher.UIThread.Post(() =>
        {
            CommandLine.Focus();
        });
    }

    private void OnAppearanceChanged()
    {
        var editor = this.FindControl<TextEditor>("Messages");
        editor?.TextArea.TextView.Redraw();
    }
}
