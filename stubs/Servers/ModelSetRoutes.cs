// Stands in for the CSL model-set service: POST /api/v3/DownloadModelSet {"token"} answers the
// package's download address only for a valid token from the sign-in stand-in; the address
// (GET /downloads/csl/CSL_Package.zip?token=...) zips data/csl, the stand-in model set, for a
// valid token only.
using System.IO.Compression;
using System.Text.Json.Nodes;

namespace Servers;

public static class ModelSetRoutes
{
    public static void Map(WebApplication app, SignIn signIn)
    {
        app.MapPost("/api/v3/DownloadModelSet", async (HttpRequest request) =>
        {
            var token = (await JsonNode.ParseAsync(request.Body))?["token"]?.ToString();
            if (signIn.Validate(token) is null)
                return Results.Json(new JsonObject { ["success"] = false, ["error_msg"] = "Invalid or expired token", ["download_url"] = null }, statusCode: 401);
            var url = $"{request.Scheme}://{request.Host}/downloads/csl/CSL_Package.zip?token={Uri.EscapeDataString(token!)}";
            return Results.Json(new JsonObject { ["success"] = true, ["error_msg"] = null, ["download_url"] = url });
        });

        app.MapGet("/downloads/csl/CSL_Package.zip", (string? token) =>
        {
            if (signIn.Validate(token) is null)
                return Results.Unauthorized();
            var zip = new MemoryStream();
            ZipFile.CreateFromDirectory(Path.Combine(HttpServices.DataFolder, "csl"), zip);
            return Results.File(zip.ToArray(), "application/zip", "CSL_Package.zip");
        });
    }
}
