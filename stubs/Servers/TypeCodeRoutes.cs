namespace Servers;

/// <summary>
/// Stands in for the aircraft type-code list download (data/typecodes.json).
/// </summary>
public static class TypeCodeRoutes
{
    public static void Map(WebApplication app)
    {
        app.MapGet("/typecodes.json", () =>
            Results.File(Path.Combine(HttpServices.DataFolder, "typecodes.json"), "application/json"));
    }
}
