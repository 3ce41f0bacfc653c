/*
 * Handles sign-in and token upkeep for the voice API. SetCredentials stores the user id and
 * password. ConnectAsync then runs SignInAsync, which posts them, turns the outcome into LastError
 * and State, and on success stores the token and arms a one-shot timer. When the timer fires,
 * RenewAsync runs SignInAsync again, so each success re-arms the timer. SetAuthenticationFor
 * stamps requests with the latest token, and Disconnect clears the timer and token. _lock guards
 * the token and timer that sign-in and Disconnect both replace.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

using MIROLOR.Sdk.Net.Core.Api.Models;
using MIROLOR.Sdk.Net.Domain.Api;
using MIROLOR.Sdk.Net.Domain.Session;

using Microsoft.Extensions.Logging;

namespace MIROLOR.Sdk.Net.Core.Api;

/// <summary>
/// Signs in at the sign-in service with the user id and password, and authenticates every voice API
/// request with the token it returns. The token is renewed shortly before it expires.
/// </summary>
internal sealed class ApiSession : IDisposable
{
    /// <summary>
    /// A token expiring 60 minutes after sign-in is renewed at about minute 59.
    /// </summary>
    private static readonly TimeSpan RenewBeforeExpiry = TimeSpan.FromMinutes(1);

    private readonly ILogger? _logger;
    private readonly Lock _lock = new();
    private string _password = string.Empty;
    private string? _token;
    private Timer? _renewTimer;

    public event Action<ApiSessionState>? StateChanged;

    public ApiSessionState State { get; private set; } = ApiSessionState.Disconnected;
    public ApiSessionErrorType LastError { get; private set; } = ApiSessionErrorType.NoError;
    public HttpClient HttpClient { get; }
    public string BaseUrl { get; }
    public string Username { get; private set; } = string.Empty;

    public ApiSession(string clientName, string baseUrl, ILogger? logger = null)
    {
        _logger = logger;
        BaseUrl = baseUrl.TrimEnd('/');
        // This timeout covers both sign-in and every API request made through this client.
        HttpClient = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        // A product token can't contain spaces, so a client name such as "My Client" is sent as
        // "My_Client".
        HttpClient.DefaultRequestHeaders.UserAgent.Add(new ProductInfoHeaderValue(new ProductHeaderValue(clientName.Replace(' ', '_'))));
    }

    /// <summary>
    /// Credentials are only stored; they take effect at the next sign-in, including timer-driven
    /// renewals.
    /// </summary>
    public void SetCredentials(string username, string password)
    {
        Username = username;
        _password = password;
    }

    public async Task ConnectAsync(CancellationToken cancellationToken = default)
    {
        // Connecting is published before the request, and SignInAsync always ends in Running or
        // Error.
        SetState(ApiSessionState.Connecting);
        await SignInAsync(cancellationToken);
    }

    public void Disconnect()
    {
        using (_lock.EnterScope())
        {
            _renewTimer?.Dispose();
            _renewTimer = null;
            _token = null;
        }

        // The state is set outside the lock, so StateChanged handlers run without holding it.
        SetState(ApiSessionState.Disconnected);
    }

    public void SetAuthenticationFor(HttpRequestMessage request)
    {
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
    }

    /// <summary>
    /// Returns an empty list when the request fails.
    /// </summary>
    public async Task<List<Station>> GetStationAliasesAsync(CancellationToken cancellationToken = default)
    {
        // Network errors, non-success statuses (via EnsureSuccessStatusCode), bad JSON and
        // cancellation are all caught here, so callers see an empty list for each of them.
        try
        {
            using var request = new HttpRequestMessage(HttpMethod.Get, $"{BaseUrl}/api/v1/stations/aliases");
            SetAuthenticationFor(request);
            using var response = await HttpClient.SendAsync(request, cancellationToken);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync(ApiJsonContext.Default.ListStation, cancellationToken) ?? [];
        }
        catch (Exception ex)
        {
            _logger?.LogWarning(ex, "Failed to get station aliases");
            return [];
        }
    }

    private async Task SignInAsync(CancellationToken cancellationToken)
    {
        var error = ApiSessionErrorType.NoError;
        DateTimeOffset expiry = default;
        try
        {
            var body = JsonSerializer.Serialize(new SignInRequest(Username, _password), ApiJsonContext.Default.SignInRequest);
            using var content = new StringContent(body, Encoding.UTF8, "application/json");
            using var response = await HttpClient.PostAsync($"{BaseUrl}/api/fsd-jwt", content, cancellationToken);
            var result = response.IsSuccessStatusCode
                ? await response.Content.ReadFromJsonAsync(ApiJsonContext.Default.SignInResponse, cancellationToken)
                : null;
            // The first two arms ignore the status, and result is non-null only on a success
            // status. So 200 with success and a token gives ReadExpiry's verdict, and 200
            // otherwise gives BadPassword. 401/403/404 give RejectedCredentials, 400/426 give
            // BadRequestOrClientIncompatible, and anything else, such as 500, gives
            // OtherRequestError.
            error = response.StatusCode switch
            {
                _ when result is { Success: true, Token: not null } => ReadExpiry(result.Token, out expiry),
                _ when result is not null => ApiSessionErrorType.BadPassword,
                HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden or HttpStatusCode.NotFound => ApiSessionErrorType.RejectedCredentials,
                HttpStatusCode.BadRequest or HttpStatusCode.UpgradeRequired => ApiSessionErrorType.BadRequestOrClientIncompatible,
                _ => ApiSessionErrorType.OtherRequestError
            };
            if (error != ApiSessionErrorType.NoError)
            {
                // This logs the server's error_msg when the body was parsed, otherwise the status
                // code.
                _logger?.LogWarning("Sign-in refused ({Error}): {Message}", error, result?.ErrorMsg ?? response.StatusCode.ToString());
            }
            else
            {
                using (_lock.EnterScope())
                {
                    // result is non-null here, because NoError can only come from the first switch
                    // arm.
                    _token = result!.Token;
                    // For an expiry at 10:30 with now 10:00, due is 29 minutes. An expiry under a
                    // minute away gives a negative value, which is clamped to zero so renewal
                    // starts at once.
                    var due = expiry - DateTimeOffset.UtcNow - RenewBeforeExpiry;
                    _renewTimer?.Dispose();
                    // The timer fires once and is replaced on each success, so only one renewal is
                    // pending. The returned task is discarded, and SignInAsync catches its own
                    // exceptions.
                    _renewTimer = new Timer(_ => _ = RenewAsync(), null, due < TimeSpan.Zero ? TimeSpan.Zero : due, Timeout.InfiniteTimeSpan);
                }
            }
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Sign-in failed");
            // Any throw, cancellation included, counts as a connection error.
            error = ApiSessionErrorType.ConnectionError;
        }

        LastError = error;
        // LastError is set before the state, so StateChanged handlers read the matching error.
        SetState(error == ApiSessionErrorType.NoError ? ApiSessionState.Running : ApiSessionState.Error);
    }

    private async Task RenewAsync()
    {
        // A renewal does nothing unless the session is Running, for example after a failed sign-in
        // left it in Error.
        if (State != ApiSessionState.Running) return;
        SetState(ApiSessionState.Reconnecting);
        await SignInAsync(CancellationToken.None);
    }

    /// <summary>
    /// The token is a JWT; its payload's "exp" claim (Unix seconds) says when it expires.
    /// </summary>
    private static ApiSessionErrorType ReadExpiry(string token, out DateTimeOffset expiry)
    {
        expiry = default;
        try
        {
            // The JWT payload is the second dot-separated segment. Its base64url alphabet is
            // mapped to standard base64, and a token without a second segment throws and becomes
            // InvalidAuthToken.
            var payload = token.Split('.')[1].Replace('-', '+').Replace('_', '/');
            // This pads to a multiple of four: a length of 22 gains two '=' and a length of 24
            // gains none.
            payload = payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=');
            using var doc = JsonDocument.Parse(Convert.FromBase64String(payload));
            // A missing or non-integer "exp" throws and is reported as InvalidAuthToken.
            expiry = DateTimeOffset.FromUnixTimeSeconds(doc.RootElement.GetProperty("exp").GetInt64());
        }
        catch (Exception)
        {
            return ApiSessionErrorType.InvalidAuthToken;
        }

        // A token that expires at or before now is refused even though the server issued it.
        return expiry <= DateTimeOffset.UtcNow ? ApiSessionErrorType.AuthTokenExpiryTimeInPast : ApiSessionErrorType.NoError;
    }

    private void SetState(ApiSessionState state)
    {
        // Repeated states raise nothing, so Running to Running is silent while Reconnecting to
        // Running notifies.
        if (State == state) return;
        State = state;
        _logger?.LogDebug("API session state: {State}", state);
        StateChanged?.Invoke(state);
    }

    public void Dispose()
    {
        // Disposing leaves State untouched and raises no event.
        _renewTimer?.Dispose();
        HttpClient.Dispose();
    }
}
