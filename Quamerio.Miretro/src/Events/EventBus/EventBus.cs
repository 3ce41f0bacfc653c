using Quamerio.Miretro.Ui.MessagesArea;

namespace Quamerio.Miretro.Events.EventBus;

/// <summary>
/// In-process publish/subscribe by event type. Handlers run on the publisher's thread, in the
/// order they subscribed; disposing the returned subscription detaches its handler.
/// </summary>
public class EventBus
{
    public static EventBus Instance { get; } = new();

    private readonly Dictionary<Type, List<Delegate>> _handlers = new();
    private readonly object _syncRoot = new();

    public IDisposable Subscribe<T>(Action<T> handler)
    {
        lock (_syncRoot)
        {
            if (!_handlers.TryGetValue(typeof(T), out var handlers))
            {
                handlers = new List<Delegate>();
                _handlers[typeof(T)] = handlers;
            }

            handlers.Add(handler);
        }

        return new Subscription(() =>
        {
            lock (_syncRoot)
            {
                _handlers[typeof(T)].Remove(handler);
            }
        });
    }

    public void Publish<T>(T message)
    {
        // A snapshot is taken so handlers may subscribe or unsubscribe while the event is delivered.
        Delegate[] handlers;
        lock (_syncRoot)
        {
            if (!_handlers.TryGetValue(typeof(T), out var list))
                return;
            handlers = list.ToArray();
        }

        foreach (var handler in handlers)
        {
            ((Action<T>)handler)(message);
        }
    }

    /// <summary>
    /// Posts a line to the messages tab; publishToXplane also shows it in the simulator.
    /// </summary>
    public void Notify(string message, MessageType type, bool publishToXplane = default)
    {
        Publish(new MessagePosted(message, type, publishToXplane));
    }

    private sealed class Subscription(Action unsubscribe) : IDisposable
    {
        private Action? _unsubscribe = unsubscribe;

        public void Dispose()
        {
            Interlocked.Exchange(ref _unsubscribe, null)?.Invoke();
        }
    }
}
