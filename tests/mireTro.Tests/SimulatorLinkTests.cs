/*
 * Connects an XplaneAdapter to a SimulatorStandIn on a free loopback port. It checks radio
 * updates, a transponder command, replay mode, loss of the connection, and a serializer round
 * trip. Events from the global EventBus collect in _events. Each test polls them, or the adapter,
 * with WaitUntil, which other test classes also call.
 */
extern alias simulator;
using System.Collections.Concurrent;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Networking.XplaneAdapter.Dto;
using Quamerio.Miretro.Networking.XplaneAdapter.Types;
using SimulatorStandIn = simulator::Simulator.SimulatorStandIn;

namespace mireTro.Tests;

/// <summary>
/// The client's simulator link against the simulator stand-in, both in-process on loopback.
/// </summary>
public class SimulatorLinkTests : IDisposable
{
    private readonly SimulatorStandIn _simulator = new(0, TextWriter.Null);
    private readonly XplaneAdapter _adapter;
    /// <summary>
    /// Concurrent because the handlers enqueue while the test enumerates it inside WaitUntil.
    /// </summary>
    private readonly ConcurrentQueue<object> _events = new();
    private readonly List<IDisposable> _subscriptions;

    public SimulatorLinkTests()
    {
        // Subscribed before the adapter exists, so no event from its first connection is missed.
        _subscriptions =
        [
            EventBus.Instance.Subscribe<SimConnectionStateChanged>(_events.Enqueue),
            EventBus.Instance.Subscribe<RadioStackStateChanged>(_events.Enqueue),
            EventBus.Instance.Subscribe<ReplayModeEnabledChanged>(_events.Enqueue)
        ];
        _adapter = new XplaneAdapter(new MiretroConfig { XplanePort = _simulator.Port });
    }

    public void Dispose()
    {
        _adapter.Dispose();
        _simulator.Dispose();
        // EventBus.Instance is static, so subscriptions left in place would keep collecting other
        // tests' events.
        _subscriptions.ForEach(s => s.Dispose());
    }

    /// <summary>
    /// Checks the condition first, so one that is already true returns at once. Otherwise it polls
    /// every 20 ms and fails with "timed out" once the deadline passes, about 250 polls for the
    /// default 5 seconds.
    /// </summary>
    internal static async Task WaitUntil(Func<bool> condition, int seconds = 5)
    {
        var deadline = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            Assert.True(DateTime.UtcNow < deadline, "timed out");
            await Task.Delay(20);
        }
    }

    [Fact]
    public async Task ComChangeArrivesAndTransponderModeReachesTheSimulator()
    {
        await WaitUntil(() => _adapter.IsXplaneConnected);

        _simulator.Execute("com1 121.500");
        // The command's 121.500 arrives as 121_500_000, a million times larger.
        await WaitUntil(() => _events.OfType<RadioStackStateChanged>().Any(e => e.RadioStack.Com1Frequency == 121_500_000));

        _adapter.SetTransponderMode(TransponderMode.ModeC);
        // ModeC shows up in the simulator's state as 2.
        await WaitUntil(() => _simulator.State.TransponderMode == 2);
    }

    [Fact]
    public void EnvelopeRoundTripsThroughTheGeneratedResolver()
    {
        var tower = new NearbyAtcDto.AtcStation { Callsign = "EDDF_TWR", Name = "Frankfurt Tower", Frequency = "119.900", XplaneFrequency = 119_900_000 };

        var message = DtoEnvelopeSerializer.Deserialize(DtoEnvelopeSerializer.Serialize(new NearbyAtcDto { Tower = [tower] }));

        var nearbyAtc = Assert.IsType<NearbyAtcDto>(message);
        Assert.Equal([tower], nearbyAtc.Tower);
        // Center was never set, yet it comes back empty rather than null.
        Assert.Empty(nearbyAtc.Center);
    }

    [Fact]
    public async Task SilentSimulatorIsReportedDisconnected()
    {
        await WaitUntil(() => _adapter.IsXplaneConnected);

        _simulator.Dispose();

        // Silence is noticed at the first heartbeat after three seconds.
        await WaitUntil(() => _events.OfType<SimConnectionStateChanged>().Any(e => !e.Connected), 10);
        Assert.False(_adapter.IsXplaneConnected);
        // Losing the connection also clears the last radio stack.
        Assert.Null(_adapter.CurrentRadioStack);
    }

    [Fact]
    public async Task ReplayModeIsPublished()
    {
        await WaitUntil(() => _adapter.IsXplaneConnected);

        _simulator.Execute("replay on");

        await WaitUntil(() => _events.OfType<ReplayModeEnabledChanged>().Any(e => e.Enabled));
        Assert.True(_adapter.ReplayModeEnabled);
    }
}
