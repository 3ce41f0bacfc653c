// Stands in for X-Plane with the client's plugin on this machine (127.0.0.1 only). Usage:
//   dotnet run --project stubs/Simulator -- [--port 53100] [--plugin-path FOLDER]
// The plugin's hot-reload endpoint listens on TCP at the same port (PluginReloadEndpoint.cs);
// FOLDER is the installed plugin, by default ~/X-Plane 12/Resources/plugins/mireTro.
// Each console line changes the simulator's state (type "help"); Ctrl+C ends.
using Simulator;

var options = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
    options[args[i]] = args[i + 1];

using var simulator = new SimulatorStandIn(
    options.TryGetValue("--port", out var port) ? int.Parse(port) : SimulatorStandIn.DefaultPort, Console.Out);
await using var pluginReload = new PluginReloadEndpoint(options.GetValueOrDefault("--plugin-path", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "X-Plane 12", "Resources", "plugins", "mireTro")), simulator.PluginVersion.Version, simulator.Port);
Console.WriteLine($"Simulator stand-in on UDP 127.0.0.1:{simulator.Port}; type help for its commands");

while (Console.ReadLine() is { } line)
    Console.WriteLine(simulator.Execute(line));

// Without a console (started in the background) it runs until it is ended.
await Task.Delay(Timeout.Infinite);
