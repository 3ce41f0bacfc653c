// Stand-in for the network services the client, the SDK and the installer talk to: the sign-in
// service, the voice API and its UDP voice relay. It listens on 127.0.0.1 only.
// Usage: Servers [--http-port 5080] [--udp-port 50000]
var app = Servers.StandIn.Build(args);
await app.RunAsync();
