/*
 * Routes application events into the main "Messages" tab and handles what the user types in its
 * command line. The constructor subscribes to four event-bus events, and each handler turns its
 * event into lines added through AddText. Dispose releases all four subscriptions. Typed input is
 * trimmed and then dispatched: ".clear" and ".copy" are handled here, other dot-commands go to the
 * command processor, and plain text is published as a radio message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Threading;
using Quamerio.Miretro.CommandProcessing;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Sounds;
using Quamerio.Miretro.Ui.Formatting;
using Quamerio.Miretro.Ui.Controls;

namespace Quamerio.Miretro.Ui.MessagesArea
{
    public partial class MainTabViewModel :
        BaseTabViewModel, IDisposable
    {
        private readonly IDotCommandProcessor _dotCommandProcessor;
        private readonly ISoundManager _soundManager;
        /// <summary>
        /// Subscription handles are kept only so that Dispose can end each one.
        /// </summary>
        private IDisposable? _notificationSubscription;
        private IDisposable? _clearMessagesTabSubscription;
        private IDisposable? _selcalAlertSubscription;
        private IDisposable? _controllerAtisSubscription;
        public CommandLineViewModel CommandLineViewModel { get; } = new();

        public MainTabViewModel(IDotCommandProcessor dotCommandProcessor, ISoundManager soundManager)
        {
            _dotCommandProcessor = dotCommandProcessor;
            _soundManager = soundManager;

            // Posted messages keep the type they were published with, and that type drives line
            // colouring.
            _notificationSubscription = EventBus.Instance.Subscribe<MessagePosted>(e => AddText(e.Message, e.Type));
            _clearMessagesTabSubscription = EventBus.Instance.Subscribe<ClearMessagesTab>(OnClearMessagesTab);
            _selcalAlertSubscription = EventBus.Instance.Subscribe<SelcalAlertReceived>(OnSelcalAlertReceived);
            _controllerAtisSubscription = EventBus.Instance.Subscribe<ControllerAtisReceived>(OnControllerAtisReceived);
        }

        public override string HeaderText => "Messages";

        public void Dispose()
        {
            _notificationSubscription?.Dispose();
            _clearMessagesTabSubscription?.Dispose();
            _selcalAlertSubscription?.Dispose();
            _controllerAtisSubscription?.Dispose();
        }

        public void HandleClearKey()
        {
            // The clear key empties the command line only when it holds text; an empty or null
            // line is left untouched.
            if (!string.IsNullOrEmpty(CommandLine))
            {
                CommandLine = string.Empty;
            }
        }

        private void OnControllerAtisReceived(ControllerAtisReceived e)
        {

            // Blank and whitespace-only lines are dropped. If none remain, even the sender header
            // is skipped. For example, Lines ["", "INFO A"] from X prints "X:" and then "INFO A".
            List<string> lines = e.Lines.Where((string x) => !string.IsNullOrWhiteSpace(x)).ToList();
            if (lines.Count == 0)
            {
                return;
            }
            AddText(e.From + ":", MessageType.Info);
            foreach (string item in lines)
            {
                AddText(item, MessageType.Info);
            }
        }

        private void OnSelcalAlertReceived(SelcalAlertReceived obj)
        {
            // Only the first entry of Frequencies is reported, formatted for display.
            AddText("SELCAL alert received on " + FrequencyFormatter.FormatFromNetwork(obj.Frequencies[0]), MessageType.Info);
        }

        private void OnClearMessagesTab(ClearMessagesTab e)
        {
            // When the event arrives off the UI thread, the handler re-posts itself to the UI
            // thread and returns, so ClearMessages only runs on the UI thread.
            if (!Dispatcher.UIThread.CheckAccess())
            {
                Dispatcher.UIThread.Post(() => OnClearMessagesTab(e));
                return;
            }

            // Only handle events for this tab
            if (e.TabName == HeaderText)
            {
                ClearMessages();
            }
        }

        /// <summary>
        /// The toolkit generates a command from this method, which receives the entered text.
        /// </summary>
        [RelayCommand]
        private async Task ProcessCommandLine(string commandLine)
        {
            commandLine = commandLine.Trim();

            // ".clear" does not clear the tab directly. It publishes ClearMessagesTab with this
            // tab's header, and the clear then comes back through OnClearMessagesTab. Matching
            // ignores case and runs after trimming, so " .CLEAR " also clears.
            if (string.Equals(commandLine, ".clear", System.StringComparison.OrdinalIgnoreCase))
            {
                EventBus.Instance.Publish(new ClearMessagesTab(HeaderText, true));
            }
            else if (string.Equals(commandLine, ".copy", System.StringComparison.OrdinalIgnoreCase))
            {
                await CopyMessages();
            }
            else if (commandLine.StartsWith('.'))
            {
                // A failing dot-command is shown as an error line with an error sound instead of
                // propagating out of the command.
                try
                {
                    await _dotCommandProcessor.Process(commandLine, null);
                }
                catch (System.Exception ex)
                {
                    AddText(ex.Message, MessageType.Error);
                    _soundManager.Play(SoundEvent.Error);
                }
            }
            else
            {
                // Any input not starting with '.', including an empty string after trimming, is
                // published as a radio message.
                EventBus.Instance.Publish(new RadioMessageSent(commandLine));
            }
        }
    }
}
