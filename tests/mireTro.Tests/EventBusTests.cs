/*
 * Subscribes to a private Ping record on the shared EventBus, publishes once before and once after
 * disposing the subscription, and expects only the first value.
 */
using Quamerio.Miretro.Events.EventBus;

namespace mireTro.Tests;

public class EventBusTests
{
    private record Ping(int Value);

    [Fact]
    public void DeliversToSubscribersUntilUnsubscribed()
    {
        var received = new List<int>();
        var subscription = EventBus.Instance.Subscribe<Ping>(p => received.Add(p.Value));

        EventBus.Instance.Publish(new Ping(1));
        subscription.Dispose();
        EventBus.Instance.Publish(new Ping(2));

        Assert.Equal([1], received);
    }
}
