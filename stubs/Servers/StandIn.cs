// Stand-in host: builds the HTTP routes and the UDP relay of every stand-in service on loopback.
namespace Servers;

public static class StandIn
{
    /// <summary>
    /// Port 0 picks a free port; the bound HTTP address is in app.Urls after start, the UDP port in
    /// VoiceRelay.Port.
    /// </summary>
    public static WebApplication Build(string[] args)
    {
        var httpPort = IntArg(args, "--http-port", 5080);
        var builder = WebApplication.CreateSlimBuilder();
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        builder.WebHost.UseUrls($"http://127.0.0.1:{httpPort}");
        var dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
        var signIn = new SignIn(Path.Combine(dataFolder, "users.json"));
        var relay = new VoiceRelay(IntArg(args, "--udp-port", 50000));
        builder.Services.AddSingleton(signIn);
        builder.Services.AddSingleton(relay);
        builder.Services.AddHostedService(_ => relay);

        var app = builder.Build();
        signIn.Map(app);
        VoiceApi.Map(app, signIn, relay, Path.Combine(dataFolder, "stations.json"));
        return app;
    }

    internal static int IntArg(string[] args, string name, int fallback)
    {
        var index = Array.IndexOf(args, name);
        return index >= 0 && index + 1 < args.Length ? int.Parse(args[index + 1]) : fallback;
    }
}
