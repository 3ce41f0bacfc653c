using System.Net;

namespace Servers;

/// <summary>
/// The HTTP services on one loopback port. Each service maps its own routes (see the *Routes
/// files); their data comes from the data folder beside the program.
/// </summary>
public static class HttpServices
{
    public static string DataFolder => Path.Combine(AppContext.BaseDirectory, "data");

    /// <summary>
    /// Port 0 takes a free port; BaseUrl tells which, VoiceRelay.Port for the UDP voice relay and
    /// NetworkServer.Port for the network server.
    /// </summary>
    public static async Task<WebApplication> StartAsync(int port, int udpPort = 0, int networkPort = 0)
    {
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        var signIn = new SignIn(Path.Combine(DataFolder, "users.json"));
        builder.Services.AddSingleton(signIn);
        var relay = new VoiceRelay(udpPort);
        builder.Services.AddSingleton(relay);
        builder.Services.AddHostedService(_ => relay);
        var network = new NetworkServer(networkPort, signIn, Path.Combine(DataFolder, "network.json"));
        builder.Services.AddSingleton(network);
        builder.Services.AddHostedService(_ => network);

        var app = builder.Build();
        app.Use(async (context, next) =>
        {
            Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString}");
            await next();
        });

        ConfigurationRoutes.Map(app);
        TypeCodeRoutes.Map(app);
        MetarRoutes.Map(app);
        signIn.Map(app);
        VoiceApi.Map(app, signIn, relay, Path.Combine(DataFolder, "stations.json"));
        UpdateRoutes.Map(app);
        ModelSetRoutes.Map(app, signIn);

        await app.StartAsync();
        return app;
    }

    public static string BaseUrl(WebApplication app) => app.Urls.First();
}
