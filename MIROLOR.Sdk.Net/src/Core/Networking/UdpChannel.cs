using MIROLOR.Sdk.Net.Core.Networking.Crypto;
using MIROLOR.Sdk.Net.Core.Networking.Protocol;
using Microsoft.Extensions.Logging;
using PolyType;
using System.Buffers;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;

namespace MIROLOR.Sdk.Net.Core.Networking
{
    internal class UdpChannel : Channel
    {
        /// <summary>
        /// Uses [Chanel.Encapsulate] but maintains internal state for transmission.
        /// </summary>
        /// <param name="pkt"></param>
        internal void SendDto<T>(T pkt) where T : INamedDto, IShapeable<T>
        {
            if (_udpClient == null || _voiceServerEndpoint == null)
            {
                return;
            }

            if (_sendBuffer == null)
            {
                // The buffer is per thread, so threads sending at once do not overwrite each
                // other's packet.
                _sendBuffer = new byte[65536];
            }

            // The counter starts at -1, so the first packet uses sequence 1; the atomic increment
            // gives each send its own nonce.
            var seq = (ulong)Interlocked.Increment(ref _txSequence);
            // Sends are always encrypted; the receiver drops any other mode.
            int encapsulatedSize = this.Encapsulate(_sendBuffer, _sendBuffer.Length, seq, CryptoDtoMode.ChaCha20Poly1305, pkt);
            if (encapsulatedSize <= 0)
            {
                return;
            }

            try
            {
                // Failures are logged and kept in _lastErrno rather than thrown; the packet is not
                // retried.
                _udpClient.Send(_sendBuffer, 0, encapsulatedSize, SocketFlags.None);
            }
            catch (SocketException se)
            {
                _lastErrno = se.ErrorCode;
                _logger?.LogWarning(se, "UDP send failed from {LocalEndpoint} to {RemoteEndpoint} (errno={ErrorCode})", _udpClient.LocalEndPoint, _voiceServerEndpoint, se.ErrorCode);
            }
            catch (Exception ex)
            {
                _lastErrno = ex.HResult;
                _logger?.LogWarning(ex, "UDP send failed from {LocalEndpoint} to {RemoteEndpoint} (hresult={HResult})", _udpClient.LocalEndPoint, _voiceServerEndpoint, ex.HResult);
            }
        }

        internal int GetLastErrno()
        {
            return this._lastErrno;
        }


        /// <summary>
        /// Receive sequence validation for anti-replay protection and ordering.
        /// </summary>
        private readonly SequenceTest _receiveSequence;

        /// <summary>
        /// Per-thread buffer pool for reuse (one buffer per thread).
        /// Each thread gets its own buffer to eliminate allocations and thread contention.
        /// </summary>
        [ThreadStatic]
        private static byte[]? _sendBuffer;

        // String is not efficiently copyable in Span<byte> or Span<char>, nor does
        // it support inline parsing of IPAddress https://learn.microsoft.com/en-us/dotnet/api/system.net.ipaddress.parse?view=net-10.0#system-net-ipaddress-parse(system-string)
        // so we keep it as a string.

        /// <summary>
        /// The Address of the voice server this client is able to connect to.
        /// </summary>
        private string _address = string.Empty;

        /// <summary>
        /// Cancellation token source for the background receive loop.
        /// </summary>
        private CancellationTokenSource? _receiveCts;

        /// <summary>
        /// The voice server endpoint.
        /// </summary>
        private IPEndPoint? _voiceServerEndpoint;

        /// <summary>
        /// The UDP socket used for communications.
        /// </summary>
        private Socket? _udpClient;

        /// <summary>
        /// Background task reading incoming datagrams.
        /// </summary>
        private Task? _receiveTask;

        /// <summary>
        /// Whether current client can transmit to the configured server.
        /// </summary>
        private volatile bool _isOpen;

        /// <summary>
        /// The error code of the last failed socket operation.
        /// </summary>
        private int _lastErrno = 0;

        /// <summary>
        /// Whether the UDP channel has been disposed.
        /// </summary>
        private bool _disposed;

        /// <summary>
        /// Handlers keyed by DTO name. Decapsulated payloads are routed by
        /// <see cref="ProcessDatagram"/> to the matching handler.
        /// </summary>
        private readonly ConcurrentDictionary<string, Action<ReadOnlyMemory<byte>>> _dtoHandlers = new();

        private readonly Microsoft.Extensions.Logging.ILogger? _logger;

        /// <summary>
        /// Transmit sequence counter, incremented atomically for each sent packet.
        /// The incremented value is passed to Encapsulate to generate nonces for encryption.
        /// </summary>
        private long _txSequence = -1;

        /// <summary>
        /// Registers a callback that receives the serialized data exchange objects of a given
        /// DTO type when they arrive on this channel.
        /// </summary>
        /// <param name="dtoName">Name provided via <see cref="MIROLOR.Sdk.Net.Core.Networking.Protocol.INamedDto.GetName()"/></param>
        /// <param name="callback">Callback to invoke when the DTO is decoded.</param>
        internal void RegisterDtoHandler(string dtoName, Action<ReadOnlyMemory<byte>> callback)
        {
            ArgumentNullException.ThrowIfNull(dtoName, nameof(dtoName));
            ArgumentNullException.ThrowIfNull(callback, nameof(callback));

            _dtoHandlers[dtoName] = callback;
        }

        /// <summary>
        /// The history size is limited to 1..64 by SequenceTest.
        /// </summary>
        internal UdpChannel(Microsoft.Extensions.Logging.ILogger? logger = null, int receiveSequenceHistorySize = 10)
        {
            _logger = logger;
            // Initialize sequence test: window size 10 prevents overflow attacks while keeping buffer conservative
            _receiveSequence = new SequenceTest(0, receiveSequenceHistorySize);
        }

        internal void SetAddress(string address)
        {
            _address = address ?? string.Empty;
        }

        /// <summary>
        /// Opens the channel to the configured address; returns false on any failure.
        /// </summary>
        /// <returns></returns>
        internal bool Open()
        {
            // Reopening starts with empty replay history, so sequences seen before are accepted
            // again.
            _receiveSequence.Reset(); // Initialize fresh sequence test (no prior history for first packet)
            _isOpen = false;

            if (string.IsNullOrWhiteSpace(_address))
            {
                return false;
            }

            if (!TryParseAddress(_address, out var host, out var port))
            {
                return false;
            }

            if (string.IsNullOrEmpty(host))
            {
                return false;
            }

            try
            {
                IPAddress[] remoteIps = Dns.GetHostAddresses(host);
                if (remoteIps.Length == 0)
                {
                    return false;
                }

                // Takes the first IPv4 or IPv6 address in resolver order.
                IPAddress? remoteIp = remoteIps.FirstOrDefault(a =>
                    a.AddressFamily == AddressFamily.InterNetwork || a.AddressFamily == AddressFamily.InterNetworkV6);
                if (remoteIp == null)
                {
                    return false;
                }

                _voiceServerEndpoint = new IPEndPoint(remoteIp, port);
                _udpClient = new Socket(remoteIp.AddressFamily, SocketType.Dgram, ProtocolType.Udp);

                // The client binds to ANY on an ephemeral local port.
                _udpClient.Bind(remoteIp.AddressFamily == AddressFamily.InterNetworkV6
                    ? new IPEndPoint(IPAddress.IPv6Any, 0)
                    : new IPEndPoint(IPAddress.Any, 0));

                // Connecting the socket fixes the peer, so Send needs no endpoint and only
                // datagrams from that server are received.
                _udpClient.Connect(_voiceServerEndpoint);

                _receiveCts = new CancellationTokenSource();
                // The receive loop starts only after the socket is bound and connected.
                _receiveTask = Task.Run(() => ReceiveLoopAsync(_receiveCts.Token), _receiveCts.Token);

                _isOpen = true;
                _logger?.LogInformation("UDP channel opened from {LocalEndpoint} to {RemoteEndpoint}", _udpClient.LocalEndPoint, _voiceServerEndpoint);
                return true;
            }
            catch (SocketException se)
            {
                _lastErrno = se.ErrorCode;
                _logger?.LogWarning(se, "Failed to open UDP channel to {Address} (errno={ErrorCode})", _address, se.ErrorCode);
                return false;
            }
            catch (Exception ex)
            {
                _lastErrno = ex.HResult;
                _logger?.LogWarning(ex, "Failed to open UDP channel to {Address} (hresult={HResult})", _address, ex.HResult);
                return false;
            }
        }

        /// <summary>
        /// Tries to parse an address in the form 'host:port'.
        /// </summary>
        /// <param name="address"></param>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <returns>True if parsed (valid host and port in range 1-65535); false otherwise</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool TryParseAddress(string address, out string host, out int port)
        {
            host = null!;
            port = 0;

            // Find the last colon (IPv4/hostname:port or [IPv6]:port)
            var colonIndex = address.LastIndexOf(':');
            // A colon at index 0 means an empty host and one at the end means an empty port, so
            // both fail.
            if (colonIndex <= 0 || colonIndex == address.Length - 1)
            {
                return false;
            }
            // For "[::1]:5000" the host keeps its brackets: "[::1]".
            host = address.Substring(0, colonIndex);

            ReadOnlySpan<char> span = address.AsSpan();
            ReadOnlySpan<char> portSpan = span[(colonIndex + 1)..];

            return int.TryParse(portSpan, out port) && port > 0 && port <= 65535;
        }

        /// <summary>
        /// Closes the UDP channel; Close can be called more than once.
        /// </summary>
        internal void Close()
        {
            _logger?.LogDebug("Closing UDP channel");
            if (_udpClient != null)
            {
                try
                {
                    _receiveCts?.Cancel();
                    // Waits at most one second for the loop before closing the socket; the socket
                    // close also ends a pending receive.
                    _receiveTask?.Wait(TimeSpan.FromSeconds(1));
                }
                catch { }

                try
                {
                    _udpClient.Close();
                }
                catch { }

                _udpClient = null;
            }

            _isOpen = false;
            this._receiveSequence.Reset();
        }

        internal bool IsOpen => _isOpen && _udpClient != null;

        internal override void SetChannelConfig(ChannelConfig config)
        {
            ArgumentNullException.ThrowIfNull(config, nameof(config));

            // A receive key of the wrong length is passed on so the base method throws its length
            // error.
            if (config.AeadReceiveKey.Length != KeySize)
            {
                base.SetChannelConfig(config);
                return;
            }
            // Replay history is reset only when the receive key really changes, since old
            // sequences are meaningless under a new key.
            if (!ReceiveKeyEquals(config.AeadReceiveKey))
            {
                // Reset anti-replay state when a new key arrives.
                _receiveSequence.Reset();
            }
            base.SetChannelConfig(config);
        }

        /// <summary>
        /// Asynchronously waits for and processes incoming datagrams until cancellation.
        /// Runs on a background task and surfaces decapsulated DTOs via <see cref="ProcessDatagram"/>.
        /// </summary>
        /// <param name="ct">Cancellation token to stop the loop.</param>
        /// <returns>A task that completes when the loop ends.</returns>
        private async Task ReceiveLoopAsync(CancellationToken ct)
        {
            int receiveBufferSize = 65536;
            var receiveBuffer = ArrayPool<byte>.Shared.Rent(receiveBufferSize);
            try
            {
                while (!ct.IsCancellationRequested && _udpClient != null)
                {
                    try
                    {
                        var size = await _udpClient.ReceiveAsync(
                            receiveBuffer.AsMemory(),
                            SocketFlags.None,
                            ct);

                        // Empty datagrams are skipped without processing.
                        if (size == 0)
                        {
                            continue;
                        }

                        if (size > 65536)
                        {
                            continue;
                        }

                        // The buffer is reused for the next receive, so ProcessDatagram must not
                        // keep references into it.
                        ProcessDatagram(receiveBuffer, size);
                    }
                    catch (OperationCanceledException)
                    {
                        break;
                    }
                    catch (ObjectDisposedException)
                    {
                        break;
                    }
                    catch (SocketException se)
                    {
                        // Socket errors are logged and the loop goes on; only cancellation or a
                        // disposed socket stops it.
                        _lastErrno = se.ErrorCode;
                        _logger?.LogWarning(se, "UDP receive failed (errno={ErrorCode})", se.ErrorCode);
                    }
                    catch (Exception ex)
                    {
                        _lastErrno = ex.HResult;
                        _logger?.LogWarning(ex, "UDP receive failed (hresult={HResult})", ex.HResult);
                    }
                }
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(receiveBuffer);
            }
        }

        /// <summary>
        /// Processes a received datagram into a decapsulated DTO.
        /// </summary>
        /// <param name="buffer">The datagram buffer.</param>
        /// <param name="size">The number of valid bytes in the buffer.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ProcessDatagram(byte[] buffer, int size)
        {
            if (!this.Decapsulate(
                    buffer,
                    size,
                    out string populatedTag,
                    out ulong populatedSequence,
                    out CryptoDtoMode populatedMode, out string dtoNameOut, out byte[] dtoBuffer))
            {
                _logger?.LogDebug("Dropped UDP datagram: failed to decapsulate");
                return; // Decapsulation failed, discard datagram
            }

            // Only authenticated datagrams are accepted on this channel
            if (populatedMode != CryptoDtoMode.ChaCha20Poly1305)
            {
                _logger?.LogDebug("Dropped UDP datagram: unexpected mode {Mode}", populatedMode);
                return; // Unauthenticated mode, discard datagram
            }

            // Validate channel tag matches expected value
            if (!string.Equals(populatedTag, this.ChannelTag, StringComparison.Ordinal))
            {
                _logger?.LogDebug("Dropped UDP datagram: unexpected channel tag {ChannelTag}", populatedTag);
                return; // Wrong channel, discard datagram
            }

            // The replay check comes after authentication so that forged packets cannot move the
            // window.
            if (this._receiveSequence.Received(populatedSequence) == ReceiveOutcome.Before)
            {
                _logger?.LogDebug("Dropped UDP datagram: duplicate/old sequence {Sequence}", populatedSequence);
                return; // Duplicate or old sequence, discard datagram
            }

            if (this._dtoHandlers.TryGetValue(dtoNameOut, out var callback))
            {
                // The handler runs on the receive task; the next datagram waits until it returns.
                callback(dtoBuffer.AsMemory());
                return;
            }

            _logger?.LogDebug("Received UDP datagram with unhandled DTO {DtoName}", dtoNameOut);
        }

        /// <summary>
        /// Disposes the UDP channel, closing the connection and clearing state.
        /// </summary>
        /// <param name="disposing">True to dispose managed resources.</param>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Close runs before the token source is disposed because it still cancels
                    // through it.
                    Close();
                    _receiveCts?.Dispose();
                }

                _disposed = true;
            }

            base.Dispose(disposing);
        }
    }
}
