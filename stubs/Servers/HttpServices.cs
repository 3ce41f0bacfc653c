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
    /// Port 0 takes a free port; BaseUrl tells which.
    /// </summary>
    public static async Task<WebApplication> StartAsync(int port)
    {
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
        builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, port));
        builder.Logging.SetMinimumLevel(LogLevel.Warning);

        var app = builder.Build();
        app.Use(async (context, next) =>
        {
            Console.WriteLine($"{context.Request.Method} {context.Request.Path}{context.Request.QueryString}");
            await next();
        });

        ConfigurationRoutes.Map(app);
        TypeCodeRoutes.Map(app);
        MetarRoutes.Map(app);

        await app.StartAsync();
        return app;
    }

    public static string BaseUrl(WebApplication app) => app.Urls.First();
}
