namespace Servers;

/// <summary>
/// Stands in for the remote configuration document the client reads at start. Its addresses
/// ({base} in data/configuration.json) point back at this stand-in, as the request reached it, and
/// {network} at its network server.
/// </summary>
public static class ConfigurationRoutes
{
    public static void Map(WebApplication app)
    {
        var network = app.Services.GetRequiredService<NetworkServer>();
        app.MapGet("/configuration.json", (HttpRequest request) =>
        {
            var template = File.ReadAllText(Path.Combine(HttpServices.DataFolder, "configuration.json"));
            var document = template.Replace("{base}", $"{request.Scheme}://{request.Host}").Replace("{network}", $"127.0.0.1:{network.Port}");
            return Results.Text(document, "application/json");
        });
    }
}
