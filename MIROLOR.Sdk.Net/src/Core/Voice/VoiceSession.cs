/*
 * Manages one voice connection for a callsign on top of an authenticated API session. ConnectAsync
 * posts to the callsign endpoint, reads the voice server address and channel config from the JSON
 * reply, opens the UDP channel and starts two background loops: one sends a heartbeat every 3
 * seconds, the other tears down and reconnects the API session once no ack has arrived for over 10
 * seconds. Every failure and every disconnect ends in FailSession, which stops the loops, closes
 * UDP, unsubscribes from API state changes and raises Disconnected or Error based on the last
 * error. SetCallsign should come before ConnectAsync because every request URL and heartbeat
 * embeds the callsign.
 */
using System.Net.Http.Json;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

using MIROLOR.Sdk.Net.Core.Api;
using MIROLOR.Sdk.Net.Core.Api.Models;
using MIROLOR.Sdk.Net.Core.Networking;
using MIROLOR.Sdk.Net.Core.Voice.Protocol;
using MIROLOR.Sdk.Net.Domain.Radio;
using MIROLOR.Sdk.Net.Domain.Session;

using Microsoft.Extensions.Logging;

namespace MIROLOR.Sdk.Net.Core.Voice;

internal sealed class VoiceSession : IDisposable {
    private readonly ILogger? _logger;
    private readonly UdpChannel _udpChannel;
    private readonly ApiSession _apiSession;
    /// <summary>
    /// Set before each FailSession call: NoError there makes FailSession raise Disconnected, and
    /// any other value makes it raise Error.
    /// </summary>
    private VoiceSessionErrorType _lastError;
    /// <summary>
    /// Unix milliseconds of the last ack, or of heartbeat start. It goes through Interlocked
    /// because the ack handler and the monitor loop may touch it concurrently.
    /// </summary>
    private long _lastHeartbeatMs;
    /// <summary>
    /// Shared by both heartbeat loops. Once cancelled it cannot restart them, so ConnectAsync
    /// replaces it.
    /// </summary>
    private CancellationTokenSource _cts = new();
    private Task? _heartbeatTask;
    private string _baseUrl = string.Empty;
    private string _callsign = string.Empty;
    private bool _disposed;

    public event Action<VoiceSessionState>? StateChanged;

    public VoiceSessionErrorType LastError => _lastError;
    public bool IsConnected => _udpChannel.IsOpen;
    public UdpChannel UdpChannel => _udpChannel;

    public VoiceSession(ApiSession apiSession, ILogger? logger = null) {
        _apiSession = apiSession;
        _logger = logger;
        _udpChannel = new UdpChannel(logger, 10);
        // Registered once in the constructor, so acks keep being handled across reconnects without
        // registering again.
        _udpChannel.RegisterDtoHandler("HA", HandleHeartbeatAck);
    }

    public async Task ConnectAsync(CancellationToken cancellationToken = default) {
        // StopHeartbeat leaves this token cancelled, and StartHeartbeat would return early on it,
        // so a fresh source is made first.
        if (_cts.IsCancellationRequested) {
            _cts.Dispose();
            _cts = new();
        }

        try {
            UpdateBaseUrl();

            using var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl);
            _apiSession.SetAuthenticationFor(request);

            var response = await _apiSession.HttpClient.SendAsync(request, cancellationToken);

            // A failure status and a reply without channel config are both treated as a bad API
            // response; FailSession then raises Error.
            if (!response.IsSuccessStatusCode) {
                _logger?.LogError("Voice session request failed: status {StatusCode}", response.StatusCode);
                _lastError = VoiceSessionErrorType.BadResponseFromApiServer;
                FailSession();
                return;
            }

            var result = await response.Content.ReadFromJsonAsync(ApiJsonContext.Default.PostCallsignResponse, cancellationToken);
            // A null result, VoiceServer or ChannelConfig all fail the same way.
            if (result?.VoiceServer?.ChannelConfig == null) {
                _logger?.LogError("Invalid or missing channel config");
                _lastError = VoiceSessionErrorType.BadResponseFromApiServer;
                FailSession();
                return;
            }

            // Address and config have to be in place before Open, which reports failure by
            // returning false rather than throwing.
            _udpChannel.SetAddress(result.VoiceServer.AddressIpV4);
            _udpChannel.SetChannelConfig(result.VoiceServer.ChannelConfig);

            if (!_udpChannel.Open()) {
                _logger?.LogError("Unable to open UDP session");
                _lastError = VoiceSessionErrorType.UdpChannelError;
                FailSession();
                return;
            }

            // Clearing the error here means a later API-driven teardown reports Disconnected
            // rather than an earlier error.
            _lastError = VoiceSessionErrorType.NoError;
            // The handler is added only on success; FailSession and Dispose remove it.
            _apiSession.StateChanged += OnStateChanged;
            StateChanged?.Invoke(VoiceSessionState.Connected);
            // Runs last, so the loops start only after the channel is open and listeners have been
            // told Connected.
            StartHeartbeat();
        } catch (Exception ex) {
            _logger?.LogError(ex, "Voice session connection failed");
            _lastError = VoiceSessionErrorType.BadResponseFromApiServer;
            FailSession();
        }
    }

    /// <summary>
    /// Posts the transceiver list as JSON to the callsign's transceivers endpoint and reports the
    /// result through the callback. Exceptions are logged and turned into false instead of being
    /// thrown, and no cancellation token is used.
    /// </summary>
    public async Task PostTransceiverUpdate(List<Transceiver> transceivers, Action<bool> callback) {
        try {
            UpdateBaseUrl();
            using var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/transceivers");
            _apiSession.SetAuthenticationFor(request);

            // Transceivers on frequency 0 are dropped; for example, frequencies [0, 5, 0] post a
            // single entry.
            var filteredDto = transceivers.Where(t => t.Frequency != 0).ToList();
            var body = JsonSerializer.Serialize(filteredDto, ApiJsonContext.Default.ListTransceiver);
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");

            var response = await _apiSession.HttpClient.SendAsync(request);
            if (!response.IsSuccessStatusCode) {
                // On rejection, the log gets the posted frequencies, the request body and the
                // response body cut to 512 characters.
                var responseBody = await ReadResponseBodyForLogAsync(response);
                _logger?.LogWarning(
                    "PostTransceiverUpdate rejected: Status={StatusCode} Frequencies={Frequencies} Response={Response} Body={Body}",
                    (int)response.StatusCode,
                    string.Join(",", filteredDto.Select(t => t.Frequency)),
                    responseBody,
                    body);
            }
            // The callback receives the status outcome whether or not the server accepted the
            // request; if anything throws before this point, the catch reports false instead.
            callback(response.IsSuccessStatusCode);

            _logger?.LogDebug("PostTransceiverUpdate: {Body}", body);
        } catch (Exception ex) {
            _logger?.LogWarning(ex, "Failed to post transceiver update");
            callback(false);
        }
    }

    /// <summary>
    /// Follows the same pattern as PostTransceiverUpdate for cross-couple groups, but posts the
    /// list unfiltered and does not log rejected responses.
    /// </summary>
    public async Task PostCrossCoupleGroupUpdateAsync(
        List<CrossCoupleGroup> group,
        Action<bool> callback) {
        try {
            UpdateBaseUrl();
            using var request = new HttpRequestMessage(HttpMethod.Post, _baseUrl + "/crossCoupleGroups");
            _apiSession.SetAuthenticationFor(request);

            var body = JsonSerializer.Serialize(group, ApiJsonContext.Default.ListCrossCoupleGroup);
            request.Content = new StringContent(body, Encoding.UTF8, "application/json");

            var response = await _apiSession.HttpClient.SendAsync(request);
            callback(response.IsSuccessStatusCode);

            _logger?.LogDebug("PostCrossCoupleGroupUpdate: {Body}", body);
        } catch (Exception ex) {
            _logger?.LogWarning(ex, "Failed to post cross-couple group update");
            callback(false);
        }
    }

    /// <summary>
    /// Caps the logged body at 512 characters plus "...", so a 600-character body logs 515
    /// characters. Read errors return a placeholder instead of throwing.
    /// </summary>
    private static async Task<string> ReadResponseBodyForLogAsync(HttpResponseMessage response) {
        try {
            var body = await response.Content.ReadAsStringAsync();
            return body.Length <= 512 ? body : body[..512] + "...";
        } catch (Exception) {
            return "<unreadable>";
        }
    }

    /// <summary>
    /// Rebuilt before each request so it follows the API session's current base URL and username
    /// and the latest callsign; for example, base B, user u and callsign C give
    /// B/api/v1/users/u/callsigns/C.
    /// </summary>
    private void UpdateBaseUrl() {
        _baseUrl = $"{_apiSession.BaseUrl}/api/v1/users/{_apiSession.Username}/callsigns/{_callsign}";
    }

    /// <summary>
    /// The payload is ignored; any HA packet only refreshes the timestamp that the monitor loop
    /// compares against.
    /// </summary>
    private void HandleHeartbeatAck(ReadOnlyMemory<byte> memory) {
        var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        _logger?.LogDebug("Heartbeat ACK received at {Now}", now);
        Interlocked.Exchange(ref _lastHeartbeatMs, now);
    }

    public void SetCallsign(string callsign) => _callsign = callsign;

    /// <summary>
    /// The public path waits for the loops to stop. The monitor loop calls the private overload
    /// without waiting, because it runs inside the task being waited on and would otherwise block
    /// for the whole 2-second wait.
    /// </summary>
    public async Task DisconnectAsync(bool reconnect = false, CancellationToken cancellationToken = default) {
        await DisconnectAsync(reconnect, cancellationToken, waitForHeartbeatShutdown: true);
    }

    private async Task DisconnectAsync(bool reconnect, CancellationToken cancellationToken, bool waitForHeartbeatShutdown) {
        // Best-effort deregister from API
        if (IsConnected) {
            try {
                UpdateBaseUrl();
                using var request = new HttpRequestMessage(HttpMethod.Delete, _baseUrl);
                _apiSession.SetAuthenticationFor(request);
                await _apiSession.HttpClient.SendAsync(request, cancellationToken);
            } catch (Exception ex) {
                _logger?.LogWarning(ex, "Failed to deregister callsign");
            }
        }

        // Runs whether the DELETE succeeded, failed or was skipped, so the channel is closed and
        // listeners are notified.
        FailSession(waitForHeartbeatShutdown);

        // Only the API session is reconnected; this voice session is not reopened here.
        if (reconnect) {
            await _apiSession.ConnectAsync(cancellationToken);
        }
    }

    /// <summary>
    /// Stops the loops, closes UDP, removes the API handler, then raises Disconnected when
    /// _lastError is NoError and Error otherwise. A plain DisconnectAsync after a good connect
    /// therefore reports Disconnected, and a heartbeat timeout reports Error.
    /// </summary>
    private void FailSession(bool waitForHeartbeatShutdown = true) {
        StopHeartbeat(waitForHeartbeatShutdown);
        _udpChannel.Close();
        _apiSession.StateChanged -= OnStateChanged;
        StateChanged?.Invoke(_lastError == VoiceSessionErrorType.NoError
            ? VoiceSessionState.Disconnected
            : VoiceSessionState.Error);
    }

    /// <summary>
    /// Skips starting when the channel is closed or the token is already cancelled. Seeding the ack
    /// time with now gives the server the full 10 seconds before the first timeout check can fire.
    /// </summary>
    private void StartHeartbeat() {
        if (!_udpChannel.IsOpen || _cts.IsCancellationRequested)
            return;

        Interlocked.Exchange(ref _lastHeartbeatMs, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        // Both loops share one token and are joined into a single task, so StopHeartbeat can
        // cancel and wait for them together.
        _heartbeatTask = Task.Run(async () =>
            await Task.WhenAll([
                SendHeartbeatsAsync(_cts.Token),
                MonitorTimeoutAsync(_cts.Token)
            ]), _cts.Token);
    }

    private async Task SendHeartbeatsAsync(CancellationToken token) {
        // Built once with the callsign current at start, so a later SetCallsign does not reach
        // heartbeats until the loops restart.
        var dto = new Heartbeat { Callsign = _callsign };
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(3));

        try {
            // The first heartbeat goes out after 3 seconds, and the loop also ends when the
            // channel closes. A failed send is logged and retried on the next tick.
            while (await timer.WaitForNextTickAsync(token) && _udpChannel.IsOpen) {
                try {
                    _udpChannel.SendDto(dto);
                } catch (Exception ex) {
                    _logger?.LogWarning(ex, "Heartbeat send failed");
                }
            }
        } catch (OperationCanceledException) { }
    }

    private async Task MonitorTimeoutAsync(CancellationToken token) {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));

        try {
            while (await timer.WaitForNextTickAsync(token) && _udpChannel.IsOpen) {
                var lastMs = Interlocked.Read(ref _lastHeartbeatMs);
                var elapsed = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - lastMs;
                _logger?.LogDebug("Heartbeat check - {Elapsed}ms since last ACK", elapsed);

                // For example, with an ack at t=0 and checks once a second, the check near 10 s
                // sees about 10000 ms, which is not over the limit, and the check near 11 s
                // triggers the timeout.
                if (elapsed > 10_000) {
                    _logger?.LogWarning("Heartbeat timeout - {Elapsed:F1}s elapsed (udp errno={LastErrno})",
                        elapsed / 1000.0, _udpChannel.GetLastErrno());
                    _lastError = VoiceSessionErrorType.Timeout;
                    try {
                        // Not waiting for the loops avoids blocking on the task this code runs in.
                        // CancellationToken.None keeps the DELETE and reconnect from being cut
                        // short by the loop token, which FailSession cancels.
                        await DisconnectAsync(reconnect: true, cancellationToken: CancellationToken.None, waitForHeartbeatShutdown: false);
                    } catch (OperationCanceledException) {
                        // Expected during teardown while the heartbeat loop is shutting down.
                    }
                    // The loop ends after one timeout, even when teardown threw cancellation, so a
                    // single timeout triggers only one reconnect.
                    break;
                }
            }
        } catch (OperationCanceledException) { }
    }

    private void StopHeartbeat(bool waitForCompletion = true) {
        // Returns when no loops were started or they were already stopped.
        if (_heartbeatTask == null) return;

        if (!_cts.IsCancellationRequested) {
            try {
                _cts.Cancel();
            } catch (ObjectDisposedException) {
                // Another heartbeat teardown is already completing this CTS.
            }
        }

        // The wait is capped at 2 seconds; hitting that limit is not an error, and the task
        // reference is dropped either way.
        if (waitForCompletion) {
            try {
                // Wait for both heartbeat and monitor to finish before reconnecting.
                _heartbeatTask.Wait(TimeSpan.FromSeconds(2));
            } catch (AggregateException aex) when (aex.InnerException is OperationCanceledException) {
                // Expected during teardown. The coordinated loops may report a cancelled task.
            } catch (Exception ex) {
                _logger?.LogWarning(ex, "Error while stopping heartbeat");
            }
        }

        _heartbeatTask = null;
    }

    private void OnStateChanged(ApiSessionState state) {
        // An API disconnect or error tears down the voice session while UDP is still open.
        // _lastError is left unchanged, so after a clean connect this reports Disconnected.
        if (state is ApiSessionState.Disconnected or ApiSessionState.Error) {
            if (IsConnected) {
                FailSession();
            }
        }
    }

    /// <summary>
    /// Repeat calls do nothing after the first. The loops are stopped before the token source and
    /// channel they use are disposed, and unlike FailSession no StateChanged event is raised.
    /// </summary>
    public void Dispose() {
        if (_disposed) return;
        _disposed = true;
        _apiSession.StateChanged -= OnStateChanged;
        StopHeartbeat();
        _cts.Dispose();
        _udpChannel.Dispose();
    }
}
