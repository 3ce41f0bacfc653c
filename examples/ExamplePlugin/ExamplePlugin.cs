using Quamerio.Miretro.PluginSdk;

namespace ExamplePlugin;

/// <summary>
/// Logs the broker's events to the console and, once connected, posts a debug message and asks for
/// the METAR of EGLL, which it posts to the Messages tab when it arrives.
/// </summary>
public class ExamplePlugin : IPlugin
{
    public void Initialize(IBroker broker)
    {
        Console.WriteLine($"[ExamplePlugin] loaded, API {broker.ApiVersion}");
        broker.NetworkConnected += (_, e) =>
        {
            Console.WriteLine($"[ExamplePlugin] connected as {e.Callsign}");
            broker.PostDebugMessage($"Example plugin: connected as {e.Callsign}");
            broker.RequestMetar("EGLL");
        };
        broker.NetworkDisconnected += (_, _) => Console.WriteLine("[ExamplePlugin] disconnected");
        broker.MetarReceived += (_, e) =>
        {
            Console.WriteLine($"[ExamplePlugin] METAR {e.Metar}");
            broker.PostDebugMessage($"Example plugin: METAR {e.Metar}");
        };
        broker.RadioMessageReceived += (_, e) => Console.WriteLine($"[ExamplePlugin] radio {e.From}: {e.Message}");
        broker.PrivateMessageReceived += (_, e) => Console.WriteLine($"[ExamplePlugin] private {e.From}: {e.Message}");
        broker.ControllerAdded += (_, e) => Console.WriteLine($"[ExamplePlugin] controller {e.Callsign} on {e.FrequencyHz}");
        broker.SessionEnded += (_, _) => Console.WriteLine("[ExamplePlugin] session ended");
    }
}
