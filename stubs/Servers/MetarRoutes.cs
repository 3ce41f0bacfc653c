namespace Servers;

/// <summary>
/// Stands in for the METAR service: GET /metar?id=STATION answers the station's report from
/// data/metar.txt (one report per line, starting with the station), or an empty body when the
/// station has none.
/// </summary>
public static class MetarRoutes
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/metar", (string? id) =>
        {
            var station = id?.Trim().ToUpperInvariant() ?? "";
            var report = station.Length == 0
                ? null
                : File.ReadLines(Path.Combine(HttpServices.DataFolder, "metar.txt"))
                    .FirstOrDefault(line => line.StartsWith(station + " ", StringComparison.Ordinal));
            return Results.Text(report ?? "", "text/plain");
        });
    }
}
