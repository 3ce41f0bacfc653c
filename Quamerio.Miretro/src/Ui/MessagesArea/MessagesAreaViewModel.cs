/*
 * Manages the messages area's tab strip: a main tab and a notes tab added first, followed by one
 * chat tab per callsign. Chat tabs are tracked in three places that are kept in step: the
 * displayed Tabs collection, the private _chatTabs list used for callsign lookups, and the chat
 * session registry. Event-bus handlers open, select or close chat tabs and write error or
 * first-message text. Each handler first re-posts itself to the Avalonia UI thread, so the tab
 * collections are only changed there. The constructor takes the six subscriptions and Dispose
 * releases them.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Ui.Factories;

namespace Quamerio.Miretro.Ui.MessagesArea;

public partial class MessagesAreaViewModel : ObservableViewModelBase, IDisposable
{
    private readonly ITabViewModelFactory _tabViewModelFactory;
    private readonly IChatSessionRegistry _chatSessionRegistry;
    private readonly INetworkManager _networkManager;
    private readonly MainTabViewModel _mainTabViewModel;
    /// <summary>
    /// Holds only the chat tabs in Tabs, so lookups by callsign skip the main and notes tabs;
    /// CreateChatTab and CloseChatTab add and remove a tab here, in Tabs and in the registry
    /// together.
    /// </summary>
    private readonly List<ChatTabViewModel> _chatTabs = [];

    private IDisposable? _errorOccurredSubscription = null;
    private IDisposable? _startChatSessionSubscription = null;
    private IDisposable? _closeChatSessionSubscription = null;
    private IDisposable? _closeAllChatSessionsSubscription = null;
    private IDisposable? _privateMessageSentSubscription = null;
    private IDisposable? _privateMessageReceivedSubscription = null;

    public ObservableCollection<BaseTabViewModel> Tabs { get; } = [];

    /// <summary>
    /// Marked null! because the constructor assigns it through SelectTab before any subscription
    /// can reach it.
    /// </summary>
    [ObservableProperty] private BaseTabViewModel _selectedTab = null!;

    public MessagesAreaViewModel(ITabViewModelFactory tabViewModelFactory, IChatSessionRegistry chatSessionRegistry, INetworkManager networkManager)
    {
        _tabViewModelFactory = tabViewModelFactory;
        _chatSessionRegistry = chatSessionRegistry;
        _networkManager = networkManager;

        _mainTabViewModel = tabViewModelFactory.CreateMainTabViewModel();
        Tabs.Add(_mainTabViewModel);

        var notesTabViewModel = tabViewModelFactory.CreateNotesTabViewModel();
        Tabs.Add(notesTabViewModel);

        // Runs before the subscriptions, so SelectedTab is set before CloseChatTab can compare
        // against it.
        SelectTab(_mainTabViewModel);

        // Subscriptions
        _errorOccurredSubscription = EventBus.Instance.Subscribe<ErrorOccurred>(OnErrorOccurred);
        _startChatSessionSubscription = EventBus.Instance.Subscribe<StartChatSession>(OnStartChatSession);
        _closeChatSessionSubscription = EventBus.Instance.Subscribe<CloseChatSession>(OnCloseChatSession);
        _closeAllChatSessionsSubscription = EventBus.Instance.Subscribe<CloseAllChatSessions>(OnCloseAllChatSessions);
        _privateMessageSentSubscription = EventBus.Instance.Subscribe<PrivateMessageSent>(OnPrivateMessageSent);
        _privateMessageReceivedSubscription = EventBus.Instance.Subscribe<PrivateMessageReceived>(OnPrivateMessageReceived);
    }

    public void Dispose()
    {
        _errorOccurredSubscription?.Dispose();
        _startChatSessionSubscription?.Dispose();
        _closeChatSessionSubscription?.Dispose();
        _closeAllChatSessionsSubscription?.Dispose();
        _privateMessageSentSubscription?.Dispose();
        _privateMessageReceivedSubscription?.Dispose();
    }

    [RelayCommand]
    private void CloseTab(BaseTabViewModel tab)
    {
        if (tab is ChatTabViewModel chatTab)
        {
            CloseChatTab(chatTab);

            // The published CloseChatSession also reaches OnCloseChatSession here; the tab has
            // already left _chatTabs, so that lookup finds nothing and the tab is not closed
            // twice.
            EventBus.Instance.Publish(new CloseChatSession(chatTab.Callsign, true));
        }
    }

    [RelayCommand]
    private void SelectTab(BaseTabViewModel tab)
    {
        SelectedTab = tab;

        foreach (var t in Tabs)
        {
            // Every tab is flagged, so only the selected one ends up with IsSelected true.
            t.IsSelected = (t == SelectedTab);
        }

        // Selecting a tab clears its waiting-message marker.
        SelectedTab.HasMessageWaiting = false;
    }

    private void OnErrorOccurred(ErrorOccurred e)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            // Queues the same call on the UI thread; the return keeps the body from also running
            // on the calling thread. The other handlers use the same pattern.
            Dispatcher.UIThread.Post(() => OnErrorOccurred(e));
            return;
        }

        _mainTabViewModel.AddText(e.Error, MessageType.Error);
        SelectTab(_mainTabViewModel);
    }

    private void OnPrivateMessageReceived(PrivateMessageReceived e)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => OnPrivateMessageReceived(e));
            return;
        }

        var tab = _chatTabs.FirstOrDefault(x => x.Callsign == e.From);
        // Only the first message from a callsign opens a tab, selects it and writes "From:
        // Message" into it; when a tab already exists this handler does nothing.
        if (tab is null)
        {
            tab = CreateChatTab(e.From);
            SelectTab(tab);
            tab.AddText(e.From + ": " + e.Message, MessageType.IncomingPrivate);
        }
    }

    private void OnStartChatSession(StartChatSession e)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => OnStartChatSession(e));
            return;
        }

        // A blank target is ignored, so no chat tab is ever created with an empty or whitespace
        // callsign.
        if (string.IsNullOrWhiteSpace(e.To)) return;

        // See if the tab already exists
        var chatTab = _chatTabs.FirstOrDefault(x => x.Callsign == e.To);
        if (chatTab != null)
        {
            // Activate the tab
            SelectTab(chatTab);
            return;
        }

        // New chat session was started, create a new tab and select it
        var newChatTab = CreateChatTab(e.To);
        SelectTab(newChatTab);
    }

    private void OnCloseChatSession(CloseChatSession e)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => OnCloseChatSession(e));
            return;
        }

        // Find the chat tab
        var tab = _chatTabs.FirstOrDefault(x => x.Callsign == e.To);
        if (tab is not null)
        {
            CloseChatTab(tab);
        }
    }

    private void OnCloseAllChatSessions(CloseAllChatSessions e)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => OnCloseAllChatSessions(e));
            return;
        }

        // Iterates a copy because CloseChatTab removes from _chatTabs, and changing a List during
        // foreach would throw.
        foreach (var chatTab in _chatTabs.ToList())
        {
            CloseChatTab(chatTab);

            // Publish the event
            if (e.PublishToXplane)
            {
                EventBus.Instance.Publish(new CloseChatSession(chatTab.Callsign, true));
            }
        }
    }

    private void OnPrivateMessageSent(PrivateMessageSent e)
    {
        if (!Dispatcher.UIThread.CheckAccess())
        {
            Dispatcher.UIThread.Post(() => OnPrivateMessageSent(e));
            return;
        }

        // The callsign must not be blank, while the message only has to be non-empty; a
        // whitespace-only message passes.
        if (string.IsNullOrWhiteSpace(e.To) || string.IsNullOrEmpty(e.Message)) return;

        var tab = _chatTabs.FirstOrDefault(x => x.Callsign == e.To);
        if (tab is null)
        {
            tab = CreateChatTab(e.To);
            // Prefixes the local callsign from the network manager, e.g. "ABC" and "hi" give "ABC:
            // hi".
            tab.AddText(_networkManager.Callsign + ": " + e.Message, MessageType.OutgoingPrivate);
            SelectTab(tab);
        }
    }

    private void CloseChatTab(ChatTabViewModel chatTab)
    {
        Tabs.Remove(chatTab);
        _chatTabs.Remove(chatTab);
        _chatSessionRegistry.Remove(chatTab.Callsign);

        // Select another tab if this was the selected tab
        if (SelectedTab == chatTab)
        {
            // Tabs[0] is the main tab, because it is added first and CloseTab and the other paths
            // only ever remove chat tabs. Closing the selected chat tab therefore falls back to
            // the main tab.
            SelectTab(Tabs[0]);
        }
    }

    private ChatTabViewModel CreateChatTab(string callsign)
    {
        var tab = _tabViewModelFactory.CreateChatTabViewModel(callsign);

        _chatTabs.Add(tab);
        // The registry is keyed by callsign; CloseChatTab removes the same key.
        _chatSessionRegistry.Add(tab.Callsign);
        Tabs.Add(tab);

        // Request the real name
        EventBus.Instance.Publish(new RequestRealName(tab.Callsign));

        return tab;
    }
}
