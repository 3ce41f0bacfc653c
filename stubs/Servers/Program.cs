// Stands in for the network's servers on this machine (127.0.0.1 only). Usage:
//   dotnet run --project stubs/Servers -- [--http-port 5080] [--udp-port 50000]
// The client is pointed here with --config-url http://127.0.0.1:5080/configuration.json
using Servers;

var options = StandInOptions.Parse(args);
await using var app = await HttpServices.StartAsync(options.HttpPort, options.UdpPort);
Console.WriteLine($"Stand-in HTTP services on {HttpServices.BaseUrl(app)} (Ctrl+C ends)");
await app.WaitForShutdownAsync();
