using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia;
using Avalonia.Threading;
using AvaloniaEdit.Document;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using System.Threading.Tasks;

namespace Quamerio.Miretro.Ui.MessagesArea;

/// <summary>
/// Base class for all message tab view models.
/// Provides core functionality for message handling, document management,
/// and common tab operations.
/// </summary>
public abstract partial class BaseTabViewModel : ObservableViewModelBase
{
    private readonly TextDocument _document;
    private readonly List<(int LineNumber, MessageType Type)> _lineMetadata;

    /// <summary>
    /// The header text to display on the tab.
    /// </summary>
    public abstract string HeaderText { get; }

    /// <summary>
    /// Whether the tab can be closed.
    /// </summary>
    public virtual bool IsCloseable { get; }

    /// <summary>
    /// Whether this tab is currently selected.
    /// </summary>
    [ObservableProperty]
    private bool _isSelected;

    /// <summary>
    /// Whether this tab has a message waiting (used for chat tabs).
    /// </summary>
    [ObservableProperty]
    private bool _hasMessageWaiting;

    /// <summary>
    /// The command line text for this tab.
    /// </summary>
    [ObservableProperty]
    private string _commandLine;

    /// <summary>
    /// The text document containing all messages.
    /// Used by AvaloniaEdit's TextEditor control.
    /// </summary>
    public TextDocument Document => _document;

    /// <summary>
    /// The line transformer used for colorizing messages.
    /// </summary>
    public MessageColorizingTransformer ColorizingTransformer { get; }

    /// <summary>
    /// Collection of message types by line number for colorization.
    /// </summary>
    public IReadOnlyList<(int LineNumber, MessageType Type)> LineMetadata => _lineMetadata.AsReadOnly();

    protected BaseTabViewModel()
    {
        _document = new TextDocument();
        _lineMetadata = [];
        ColorizingTransformer = new MessageColorizingTransformer(this);
    }

    /// <summary>
    /// Adds a timestamped message to the document with the specified type.
    /// </summary>
    /// <param name="text">The message text to add.</param>
    /// <param name="type">The type of message (for colorization).</param>
    public void AddText(string text, MessageType type)
    {
        // Calls from a background thread are re-posted to the UI thread, because the document and
        // line list are only touched there and the returned call runs later, not before this
        // method returns.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => AddText(text, type));
            return;
        }

        // The local time prefix has a fixed width, for example "[14:05:09] " followed by the
        // message.
        var timestamp = $"[{DateTime.Now:HH:mm:ss}] ";
        var formattedText = timestamp + text;
        
        // Store the line number before inserting
        var startLine = _document.GetLineByOffset(_document.TextLength).LineNumber;
        
        // Add a newline only if the document is not empty and doesn't end with a newline
        if (_document.TextLength > 0 && _document.Text[_document.TextLength - 1] != '\n')
        {
            // The break goes before the new text, not after it, so the document never ends with an
            // empty line; the message therefore starts on the line after the old last line.
            _document.Insert(_document.TextLength, "\n");
            startLine++;
        }
        
        _document.Insert(_document.TextLength, formattedText);
        
        // Store the line number and type for colorization later
        _lineMetadata.Add((startLine, type));
        
        // Nothing on the document itself changes, so the notification is raised by hand to make
        // bindings refresh.
        OnPropertyChanged(nameof(Document));
    }

    /// <summary>
    /// Inserts text at the beginning of the document.
    /// </summary>
    protected void InsertTextAtTop(string text, MessageType type)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => InsertTextAtTop(text, type));
            return;
        }

        if (_document.TextLength > 0)
        {
            // Every existing line moves down by one, so each recorded line number is shifted to
            // keep the colouring aligned with its text.
            _document.Insert(0, text + "\n");
            // Update line numbers for existing messages
            for (var i = 0; i < _lineMetadata.Count; i++)
            {
                var (lineNum, msgType) = _lineMetadata[i];
                _lineMetadata[i] = (lineNum + 1, msgType);
            }
        }
        else
        {
            _document.Insert(0, text);
        }
        // The list stays ordered by line number, since the new entry is both first in the list and
        // on line 1.
        _lineMetadata.Insert(0, (1, type)); // New message at line 1
        OnPropertyChanged(nameof(Document));
    }

    /// <summary>
    /// Clears all messages from the document.
    /// </summary>
    protected void ClearMessages()
    {
        // Text and metadata are cleared together; if either were kept, old types would colour new
        // lines.
        _document.Text = "";
        _lineMetadata.Clear();
        OnPropertyChanged(nameof(Document));
    }

    /// <summary>
    /// Copies all messages to the clipboard.
    /// </summary>
    protected async Task CopyMessages()
    {
        try
        {
            // Only a classic desktop lifetime with a main window provides a clipboard here;
            // otherwise the copy is skipped silently.
            if (Application.Current?.ApplicationLifetime is not IClassicDesktopStyleApplicationLifetime desktop ||
                desktop.MainWindow == null)
            {
                return;
            }
            var topLevel = TopLevel.GetTopLevel(desktop.MainWindow);
            if (topLevel?.Clipboard == null)
            {
                return;
            }

            // The confirmation is added after copying, so it is not part of the copied text.
            await topLevel.Clipboard.SetTextAsync(_document.Text);
            AddText("Messages copied to clipboard.", MessageType.Info);
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so the caller never sees an exception and no
            // confirmation is shown.
            Serilog.Log.Error(ex, "Error copying messages to clipboard");
        }
    }
}
