// Stands in for the network's servers on this machine (127.0.0.1 only). Usage:
//   dotnet run --project stubs/Servers -- [--http-port 5080] [--udp-port 50000] [--fsd-port 6809]
// The client is pointed here with --config-url http://127.0.0.1:5080/configuration.json
using Servers;

var options = StandInOptions.Parse(args);
await using var app = await HttpServices.StartAsync(options.HttpPort, options.UdpPort, options.NetworkPort);
Console.WriteLine($"Stand-in HTTP services on {HttpServices.BaseUrl(app)} (Ctrl+C ends)");
var network = app.Services.GetRequiredService<NetworkServer>();
Console.WriteLine($"Network server on 127.0.0.1:{network.Port}; console lines: {NetworkServer.Usage}");
_ = Task.Run(() =>
{
    while (Console.ReadLine() is { } line)
        Console.WriteLine(network.Command(line));
});
await app.WaitForShutdownAsync();
