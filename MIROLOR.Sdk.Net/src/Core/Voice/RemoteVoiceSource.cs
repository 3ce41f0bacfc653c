using System.Buffers;
using System.Runtime.CompilerServices;
using Concentus;
using MIROLOR.Sdk.Net.Core.Audio.Processing;
using MIROLOR.Sdk.Net.Core.Voice.Protocol;
using MIROLOR.Sdk.Net.Domain.Audio;
using Microsoft.Extensions.Logging;

namespace MIROLOR.Sdk.Net.Core.Voice;

/// <summary>
/// Receives and decodes voice data from remote clients for playback.
/// </summary>
internal sealed class RemoteVoiceSource : IDisposable
{
    private readonly Lock _lock = new();
    private readonly ILogger? _logger;
    private readonly IOpusDecoder? _decoder;
    private readonly JitterBuffer _jitterBuffer;
    private readonly AutoGainControl _agc;
    private bool _isActive;
    private long _lastActive;
    private bool _lastPacketReceived;
    private int _consecutiveSilentFrames;
    private bool _hasDecodedAudio;
    private bool _disposed;

    public RemoteVoiceSource(ILogger? logger = null, AutoGainControlSettings? agcSettings = null)
    {
        _logger = logger;
        // The jitter buffer holds back its first packet until a second one arrives or 60 ms have
        // passed since its first Add.
        _jitterBuffer = new JitterBuffer(60);
        // 48 kHz matches the decoder rate, and 960 samples at that rate is one 20 ms frame.
        _agc = new AutoGainControl(48000, agcSettings ?? AutoGainControlSettings.Default);

        try
        {
            _decoder = OpusCodecFactory.CreateDecoder(48000, 1);
        }
        catch (Exception ex)
        {
            _logger?.LogError("Error initializing Opus decoder: {Error}", ex.Message);
            _decoder = null;
        }
    }

    public bool IsActive => _isActive;
    public long LastActivityTime => _lastActive;

    public void AppendAudioDto(AudioRxDto audio)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(RemoteVoiceSource));
        }

        var now = GetUnixMilliseconds();
        // A gap over 500 ms since the last packet starts a new stream, so the buffer, decoder and
        // gain state are cleared before this packet is queued.
        if (now - _lastActive > 500)
        {
            Flush();
        }

        using (_lock.EnterScope())
        {
            _jitterBuffer.Add(audio, now);
            _lastActive = now;
            _isActive = true;
            _lastPacketReceived = audio.LastPacket;
        }
    }

    public SourceStatus GetAudioFrame(Span<float> bufferOut)
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(RemoteVoiceSource));
        }

        if (bufferOut.Length < 960)
        {
            throw new ArgumentException("Buffer must be at least 960 samples", nameof(bufferOut));
        }

        var opusFrameStatus = SourceStatus.Ok;

        // Extract BOTH buffered data AND the _lastPacketReceived flag from within the lock
        // to prevent a race condition: if the flag is read outside the lock, the remote can
        // call AppendAudioDto() (which sets _lastPacketReceived) between the lock release and
        // our read, causing us to miss the EOS signal and never transition to Closed state.
        byte[]? opusFrame;
        int opusFrameSize;
        uint sequenceCounter;
        bool lastPacketReceived;
        bool usePLC = false;

        // Held until the method returns, so Flush cannot reset the decoder or gain state during
        // the decode below.
        using var scope = _lock.EnterScope();
        // Always try to get the next packet from the buffer
        _jitterBuffer.TryGetNext(out opusFrame, out opusFrameSize, out sequenceCounter);
        // The flag is read under the same lock as the dequeue, so an end-of-stream packet
        // cannot be missed between the two.
        lastPacketReceived = _lastPacketReceived;

        if (_decoder != null)
        {
            int opusDecodedLength = 0;

            try
            {
                if (opusFrame != null && opusFrameSize > 0)
                {
                    // Normal decode with packet data
                    opusDecodedLength = _decoder.Decode(
                        new ReadOnlySpan<byte>(opusFrame, 0, opusFrameSize),
                        bufferOut.Slice(0, 960),
                        960,
                        decode_fec: false
                    );
                    _consecutiveSilentFrames = 0;
                    // The jitter buffer rented this array, so it goes back to the pool here once
                    // decoded; the catch and no-decoder paths return it too.
                    ArrayPool<byte>.Shared.Return(opusFrame);
                }
                else
                {
                    // No packet available - Check if we should use PLC (Packet Loss Concealment)
                    // Only use PLC if:
                    // - We have actually decoded audio (not initial state)
                    // - The stream hasn't officially ended (no last packet)
                    // - We haven't exceeded the PLC limit (15 frames = ~300ms)
                    usePLC = _hasDecodedAudio && !lastPacketReceived && _consecutiveSilentFrames < 15;

                    if (usePLC)
                    {
                        // Use PLC to decode a silence frame
                        opusDecodedLength = _decoder.Decode(
                            [], // Empty input triggers PLC
                            bufferOut.Slice(0, 960),
                            960,
                            decode_fec: false
                        );
                        _consecutiveSilentFrames++;
                    }
                    else if (opusFrame == null)
                    {
                        // We can't use PLC or the stream has officially ended
                        bufferOut.Clear();

                        // A stream that never decoded audio also counts up here, so after 15 empty
                        // frames it closes as well.
                        if (lastPacketReceived || _consecutiveSilentFrames >= 15)
                        {
                            // Graceful close: stream has officially ended or PLC exhausted
                            opusFrameStatus = SourceStatus.Closed;
                            _isActive = false; // Mark voice source as inactive
                            _consecutiveSilentFrames = 0; // Reset counter for next stream
                        }
                        else
                        {
                            // Still in initial state (_hasDecodedAudio == false) - wait for first audio
                            // Don't mark as Closed, just output silence and wait for data
                            _consecutiveSilentFrames++;
                        }
                        // Keep status as Ok - don't report underrun
                    }
                }
            }
            catch (Exception ex)
            {
                _logger?.LogError("Opus decode error: {Error}", ex.Message);
                bufferOut.Clear();
                opusFrameStatus = SourceStatus.Error;

                if (opusFrame != null)
                {
                    ArrayPool<byte>.Shared.Return(opusFrame);
                }
            }

            // A negative result is a codec error code, so the output is silenced instead of passed
            // on.
            if (opusDecodedLength < 0)
            {
                _logger?.LogError("Opus returned error code: {Result}", opusDecodedLength);
                bufferOut.Clear();
                opusFrameStatus = SourceStatus.Error;
            }
            else if ((opusFrame != null || usePLC))
            {
                // We have successfully decoded audio (either real or PLC)
                _hasDecodedAudio = true;
                // Apply AGC processing only when audio has actually been decoded
                _agc.Process(bufferOut.Slice(0, 960));
            }
        }
        else
        {
            // Decoder failed to initialize - fill with silence
            bufferOut.Clear();
            opusFrameStatus = SourceStatus.Error;

            if (opusFrame != null)
            {
                ArrayPool<byte>.Shared.Return(opusFrame);
            }
        }

        // Deactivate when the stream is closed or failed
        if (opusFrameStatus != SourceStatus.Ok)
        {
            _isActive = false;
        }


        return opusFrameStatus;
    }

    public void UpdateAgcSettings(AutoGainControlSettings settings)
    {
        _agc.UpdateSettings(settings);
    }

    public void Flush()
    {
        if (_disposed)
        {
            return;
        }

        using (_lock.EnterScope())
        {
            _jitterBuffer.Clear();
            // These fields are reset under the same lock that GetAudioFrame holds while decoding.
            _isActive = false;
            _lastPacketReceived = false;
            _consecutiveSilentFrames = 0;
            _hasDecodedAudio = false;
            _decoder?.ResetState();
            _agc.Reset();
        }
    }

    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        // The flag is set before the buffer is cleared, so later Append and GetAudioFrame calls
        // throw and Flush returns early.
        _disposed = true;
        using (_lock.EnterScope())
        {
            _jitterBuffer.Clear();
        }

        _decoder?.Dispose();
    }

    private static long GetUnixMilliseconds()
    {
        return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
    }

    /// <summary>
    /// Simple jitter buffer for network audio packets.
    /// </summary>
    private class JitterBuffer
    {
        private readonly List<BufferedPacket> _buffer;
        private readonly int _targetDelayMs;
        /// <summary>
        /// The first Add after construction or Clear sets this; the target delay is measured from
        /// it.
        /// </summary>
        private long _baseTimestamp;
        private bool _initialized;

        private class BufferedPacket
        {
            public byte[]? Data { get; set; }
            public int Length { get; set; }
            public long Timestamp { get; set; }
            public uint SequenceCounter { get; set; }
        }

        public JitterBuffer(int targetDelayMs)
        {
            _targetDelayMs = targetDelayMs;
            _buffer = new List<BufferedPacket>();
        }

        public void Add(AudioRxDto audio, long timestamp)
        {
            // Initialize base timestamp
            if (!_initialized)
            {
                // Later Adds leave the base unchanged until Clear resets it.
                _baseTimestamp = timestamp;
                _initialized = true;
            }

            // Create a copy of the audio data (using ArrayPool for efficiency)
            var dataCopy = ArrayPool<byte>.Shared.Rent(audio.Audio.Length);
            Buffer.BlockCopy(audio.Audio, 0, dataCopy, 0, audio.Audio.Length);

            var packet = new BufferedPacket
            {
                Data = dataCopy,
                Length = audio.Audio.Length,
                Timestamp = timestamp,
                SequenceCounter = audio.SequenceCounter
            };

            // Insert in sorted order by sequence number (handles uint wraparound correctly)
            int insertIndex = _buffer.Count;
            // Casting the unsigned difference to int compares across wraparound: 1 − 4294967295
            // wraps to 2, which is positive, so 1 sorts after 4294967295.
            while (insertIndex > 0 && Math.Sign((int)(packet.SequenceCounter - _buffer[insertIndex - 1].SequenceCounter)) < 0)
            {
                insertIndex--;
            }

            // Check for duplicate sequence numbers (adjacent entries only)
            // Return buffer to pool to avoid leaking on duplicate
            if ((insertIndex > 0 && _buffer[insertIndex - 1].SequenceCounter == packet.SequenceCounter) ||
                (insertIndex < _buffer.Count && _buffer[insertIndex].SequenceCounter == packet.SequenceCounter))
            {
                ArrayPool<byte>.Shared.Return(packet.Data!);
                return;
            }

            _buffer.Insert(insertIndex, packet);
        }

        public bool TryGetNext(out byte[]? data, out int length, out uint sequenceCounter)
        {
            data = null;
            length = 0;
            sequenceCounter = 0;

            if (_buffer.Count == 0)
            {
                return false;
            }

            var elapsed = RemoteVoiceSource.GetUnixMilliseconds() - _baseTimestamp;

            // Allow first packet to be available once we have at least 2 packets buffered
            // or once the target delay has elapsed (secondary fallback)
            if (_buffer.Count < 2 && elapsed < _targetDelayMs)
            {
                return false;
            }

            var packet = _buffer[0];
            _buffer.RemoveAt(0);

            data = packet.Data;
            length = packet.Length;
            sequenceCounter = packet.SequenceCounter;

            // Note: Don't return to pool here - caller must return after processing
            return true;
        }

        public void Clear()
        {
            foreach (var packet in _buffer)
            {
                // Every buffered packet still owns a rented array, so each one is returned before
                // the list is dropped.
                ArrayPool<byte>.Shared.Return(packet.Data!);
            }
            _buffer.Clear();
            // Resetting this lets the next Add restart the target-delay window.
            _initialized = false;
        }
    }
}
