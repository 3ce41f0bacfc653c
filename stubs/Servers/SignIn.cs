// Stand-in for the sign-in service: checks a user id and password against data/users.json and
// issues a signed token (a JWT with HS256) that the other stand-ins accept.
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Servers;

public sealed class SignIn(string usersFile)
{
    private readonly byte[] _key = RandomNumberGenerator.GetBytes(32);

    /// <summary>
    /// How long an issued token is valid.
    /// </summary>
    public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromHours(1);

    public void Map(WebApplication app)
    {
        app.MapPost("/api/fsd-jwt", async (HttpRequest request) =>
        {
            var body = await JsonNode.ParseAsync(request.Body);
            var cid = body?["cid"]?.ToString() ?? string.Empty;
            var password = body?["password"]?.ToString() ?? string.Empty;
            var user = Users().FirstOrDefault(u => u["cid"]?.ToString() == cid);
            if (user is null || user["password"]?.ToString() != password)
            {
                return Results.Json(new JsonObject { ["success"] = false, ["token"] = null, ["error_msg"] = user is null ? "Unknown user id" : "Wrong password" });
            }
            return Results.Json(new JsonObject { ["success"] = true, ["token"] = Issue(cid), ["error_msg"] = null });
        });
    }

    private IEnumerable<JsonNode> Users() => JsonNode.Parse(File.ReadAllText(usersFile))!.AsArray().OfType<JsonNode>();

    private string Issue(string cid)
    {
        var header = Base64Url("""{"alg":"HS256","typ":"JWT"}"""u8);
        var payload = Base64Url(JsonSerializer.SerializeToUtf8Bytes(new JsonObject
        {
            ["sub"] = cid,
            ["exp"] = DateTimeOffset.UtcNow.Add(TokenLifetime).ToUnixTimeSeconds()
        }));
        return $"{header}.{payload}.{Sign(header + "." + payload)}";
    }

    /// <summary>
    /// Returns the user id of a valid, unexpired token, else null.
    /// </summary>
    public string? Validate(string? token)
    {
        var parts = token?.Split('.');
        if (parts is not { Length: 3 } || Sign(parts[0] + "." + parts[1]) != parts[2]) return null;
        var payload = JsonNode.Parse(Convert.FromBase64String(parts[1].Replace('-', '+').Replace('_', '/').PadRight((parts[1].Length + 3) / 4 * 4, '=')))!;
        return payload["exp"]!.GetValue<long>() > DateTimeOffset.UtcNow.ToUnixTimeSeconds() ? payload["sub"]?.ToString() : null;
    }

    public string? Validate(HttpRequest request)
    {
        var header = request.Headers.Authorization.ToString();
        return header.StartsWith("Bearer ") ? Validate(header["Bearer ".Length..]) : null;
    }

    private string Sign(string data) => Base64Url(HMACSHA256.HashData(_key, Encoding.ASCII.GetBytes(data)));

    private static string Base64Url(ReadOnlySpan<byte> data) => Convert.ToBase64String(data).TrimEnd('=').Replace('+', '-').Replace('/', '_');
}
