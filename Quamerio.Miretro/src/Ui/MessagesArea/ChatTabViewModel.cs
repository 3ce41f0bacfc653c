/*
 * Runs a closeable private-chat tab for one callsign, wiring its command line to the shared event
 * bus. The constructor subscribes four handlers, and each one ignores events meant for other
 * callsigns. Typed input is trimmed and then handled in one of three ways: `.clear` and `.copy`
 * act on this tab only, and anything else is published as a `PrivateMessageSent`. That published
 * event comes back to `OnPrivateMessageSent`, which echoes it into the tab. Dispose must be called
 * to release the four subscriptions.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls.Documents;
using Avalonia.Media;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Ui.Controls;

namespace Quamerio.Miretro.Ui.MessagesArea;

public partial class ChatTabViewModel : BaseTabViewModel, IDisposable
{
    private readonly INetworkManager _networkManager;
    /// <summary>
    /// These hold the handles returned by the bus in the constructor; they are kept only so Dispose
    /// can release them.
    /// </summary>
    private IDisposable? _privateMessageSentSubscription;
    private IDisposable? _privateMessageReceivedSubscription;
    private IDisposable? _realNameReceivedSubscription;
    private IDisposable? _clearMessagesTabSubscription;
    /// <summary>
    /// Ensures the real-name line is inserted at most once per tab, even if several
    /// `RealNameReceived` events arrive.
    /// </summary>
    private bool _realNameDisplayed;

    public CommandLineViewModel CommandLineViewModel { get; } = new();

    public ChatTabViewModel(
        string callsign,
        INetworkManager networkManager)
    {
        Callsign = callsign;
        _networkManager = networkManager;

        _privateMessageSentSubscription = EventBus.Instance.Subscribe<PrivateMessageSent>(OnPrivateMessageSent);
        _privateMessageReceivedSubscription = EventBus.Instance.Subscribe<PrivateMessageReceived>(OnPrivateMessageReceived);
        _realNameReceivedSubscription = EventBus.Instance.Subscribe<RealNameReceived>(OnRealNameReceived);
        _clearMessagesTabSubscription = EventBus.Instance.Subscribe<ClearMessagesTab>(OnClearMessagesTab);
    }

    public string Callsign { get; }

    public override string HeaderText => Callsign;
    public override bool IsCloseable => true;

    public void Dispose()
    {
        _privateMessageSentSubscription?.Dispose();
        _privateMessageReceivedSubscription?.Dispose();
        _realNameReceivedSubscription?.Dispose();
        _clearMessagesTabSubscription?.Dispose();
    }

    public void HandleClearKey()
    {
        // The property is assigned only when the line is non-empty, so clearing an already empty
        // line writes nothing.
        if (!string.IsNullOrEmpty(CommandLine))
        {
            CommandLine = "";
        }
    }

    [RelayCommand]
    private async Task ProcessCommandLine(string cmd)
    {
        // Trimming first lets input such as " .CLEAR " match the commands below, and the trimmed
        // text is also what gets sent.
        cmd = cmd.Trim();

        // .clear — special: clears only THIS tab, publishes ClearMessagesTab
        if (string.Equals(cmd, ".clear", StringComparison.OrdinalIgnoreCase))
        {
            // Instead of clearing directly, this publishes an event that `OnClearMessagesTab`
            // receives and matches against Callsign.
            EventBus.Instance.Publish(new ClearMessagesTab(Callsign, isFromCommand: true));
            return;
        }

        // .copy — copy messages from this tab
        if (string.Equals(cmd, ".copy", StringComparison.OrdinalIgnoreCase))
        {
            await CopyMessages();
            return;
        }

        // Regular private message — send to this specific callsign
        if (_networkManager.IsTowerViewMode)
        {
            AddText("Cannot send private messages in Tower View mode.", MessageType.Error);
            return;
        }

        // Nothing is added to the tab here; the outgoing line appears when `OnPrivateMessageSent`
        // receives this same event.
        EventBus.Instance.Publish(new PrivateMessageSent(Callsign, cmd));
    }

    private void OnPrivateMessageSent(PrivateMessageSent e)
    {
        // If called off the UI thread, the handler re-posts itself to the UI dispatcher and
        // returns, so the body below runs only on the UI thread. The other three handlers follow
        // the same pattern.
        if (!Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() => OnPrivateMessageSent(e));
            return;
        }

        // An empty message, such as a blank line left after trimming, is not echoed.
        if (e.To == Callsign && !string.IsNullOrEmpty(e.Message))
        {
            AddText($"{_networkManager.Callsign}: {e.Message}", MessageType.OutgoingPrivate);
        }
    }

    private void OnClearMessagesTab(ClearMessagesTab e)
    {
        if (!Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() => OnClearMessagesTab(e));
            return;
        }

        if (e.TabName == Callsign)
        {
            ClearMessages();
        }
    }

    private void OnRealNameReceived(RealNameReceived e)
    {
        if (!Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() => OnRealNameReceived(e));
            return;
        }

        if (!_realNameDisplayed && e.From == Callsign && !string.IsNullOrWhiteSpace(e.Name))
        {
            InsertTextAtTop($"Real Name: {e.Name}", MessageType.Info);
            _realNameDisplayed = true;
        }
    }

    private void OnPrivateMessageReceived(PrivateMessageReceived e)
    {
        if (!Avalonia.Threading.Dispatcher.UIThread.CheckAccess())
        {
            Avalonia.Threading.Dispatcher.UIThread.Post(() => OnPrivateMessageReceived(e));
            return;
        }

        if (e.From == Callsign)
        {
            AddText($"{e.From}: {e.Message}", MessageType.IncomingPrivate);
            // A message that arrives while another tab is selected sets the waiting flag.
            if (!IsSelected) HasMessageWaiting = true;
        }
    }
}
