/*
 * Exchanges the configured user id and password for a network login token. It posts a JSON body to
 * the configured sign-in URL through a client shared by all instances and rejects a non-2xx
 * status. It then requires both success true and a non-empty token.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;
using Quamerio.Miretro.Config;
using Quamerio.Miretro.Io;

namespace Quamerio.Miretro.Networking;

/// <summary>
/// Gets the login token from the sign-in service: POST {"cid","password"}, answered with
/// {"success","token","error_msg"}.
/// </summary>
public class AuthTokenManager : IAuthTokenManager
{
    private static readonly HttpClient s_httpClient = new();

    private readonly IAppConfigurationProvider _appConfigurationProvider;
    private readonly IMiretroConfig _miretroConfig;

    public AuthTokenManager(IAppConfigurationProvider appConfigurationProvider, IMiretroConfig miretroConfig)
    {
        _appConfigurationProvider = appConfigurationProvider;
        _miretroConfig = miretroConfig;
    }

    public async Task<string> GetAuthToken()
    {
        // The user id is trimmed; the password is sent exactly as stored.
        var request = new JsonObject
        {
            ["cid"] = _miretroConfig.UserId.Trim(),
            ["password"] = _miretroConfig.PasswordDecrypted
        };
        using var response = await s_httpClient.PostAsync(_appConfigurationProvider.AuthUrl,
            JsonContent.Create(request, SourceGenerationContext.NewDefault.JsonObject));
        await response.ValidateResponseStatus();

        var result = JsonNode.Parse(await response.Content.ReadAsStringAsync());
        var token = result?["token"]?.GetValue<string>();
        // A missing or false success, or a missing or empty token, throws. The message carries
        // error_msg, or "no token returned" when the service gave none.
        if (result?["success"]?.GetValue<bool>() != true || string.IsNullOrEmpty(token))
            throw new ApplicationException("Sign-in failed: " + (result?["error_msg"]?.GetValue<string>() ?? "no token returned"));

        return token;
    }
}
