// Stands in for X-Plane with the client's plugin on this machine (127.0.0.1 only). Usage:
//   dotnet run --project stubs/Simulator -- [--port 53100]
// Each console line changes the simulator's state (type "help"); Ctrl+C ends.
using Simulator;

var options = new Dictionary<string, string>();
for (var i = 0; i + 1 < args.Length; i += 2)
    options[args[i]] = args[i + 1];

using var simulator = new SimulatorStandIn(
    options.TryGetValue("--port", out var port) ? int.Parse(port) : SimulatorStandIn.DefaultPort, Console.Out);
Console.WriteLine($"Simulator stand-in on UDP 127.0.0.1:{simulator.Port}; type help for its commands");

while (Console.ReadLine() is { } line)
    Console.WriteLine(simulator.Execute(line));

// Without a console (started in the background) it runs until it is ended.
await Task.Delay(Timeout.Infinite);
