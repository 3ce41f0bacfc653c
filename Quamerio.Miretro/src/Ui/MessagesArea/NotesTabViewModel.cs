/*
 * The Notes tab keeps each typed line as a note. Its ".clear" command publishes ClearMessagesTab
 * on the bus rather than clearing directly. The tab's own handler, marshalled to the UI thread,
 * then clears it, and the simulator adapter forwards the same event to the plugin. Dispose ends
 * the subscription.
 */
using Avalonia.Threading;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Ui.Controls;

namespace Quamerio.Miretro.Ui.MessagesArea;

/// <summary>
/// The user's own notes: each line typed is kept in the tab; .clear and .copy work as in the
/// other tabs.
/// </summary>
public partial class NotesTabViewModel : BaseTabViewModel, IDisposable
{
    private readonly IDisposable _clearMessagesTabSubscription;

    public CommandLineViewModel CommandLineViewModel { get; } = new();

    public NotesTabViewModel()
    {
        _clearMessagesTabSubscription = EventBus.Instance.Subscribe<ClearMessagesTab>(OnClearMessagesTab);
    }

    public override string HeaderText => "Notes";

    public void Dispose()
    {
        _clearMessagesTabSubscription.Dispose();
    }

    public void HandleClearKey()
    {
        // Empties only the command line, not the notes already shown.
        if (!string.IsNullOrEmpty(CommandLine))
        {
            CommandLine = string.Empty;
        }
    }

    private void OnClearMessagesTab(ClearMessagesTab e)
    {
        // Bus events may arrive off the UI thread, so the handler re-posts itself there.
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => OnClearMessagesTab(e));
            return;
        }

        // Every tab gets the event, so only one naming this tab clears it.
        if (e.TabName == HeaderText)
        {
            ClearMessages();
        }
    }

    [RelayCommand]
    private async Task ProcessCommandLine(string commandLine)
    {
        // Trimmed first, so the commands match despite spaces and case.
        commandLine = commandLine.Trim();

        if (string.Equals(commandLine, ".clear", StringComparison.OrdinalIgnoreCase))
        {
            EventBus.Instance.Publish(new ClearMessagesTab(HeaderText, true));
        }
        else if (string.Equals(commandLine, ".copy", StringComparison.OrdinalIgnoreCase))
        {
            await CopyMessages();
        }
        else
        {
            // Any other line is kept as a note in the notes colour.
            AddText(commandLine, MessageType.Notes);
        }
    }
}
