using MIROLOR.Sdk.Net.src.Core.Audio.Abstractions;
using Concentus;
using Concentus.Enums;

namespace MIROLOR.Sdk.Net.Core.Voice;

/// <summary>
/// A sample sink that compresses audio frames using Opus for network transmission.
/// </summary>
internal sealed class VoiceCompressionSink : ISampleSink, IDisposable
{
    private readonly ICompressedFrameSink _sink;
    private readonly IOpusEncoder? _encoder;
    private readonly byte[]? _encodedBuffer;

    public VoiceCompressionSink(ICompressedFrameSink sink)
    {
        _sink = sink;
        _encoder = OpusCodecFactory.CreateEncoder(
            48000,
            1, // Mono
            OpusApplication.OPUS_APPLICATION_VOIP
        );
        // 16 kbps mono speech keeps each voice frame small for network transmission.
        _encoder.Bitrate = 16000; // 16 kbps for voice
        // 1275 bytes is the largest size one Opus frame can take, so any encoded frame fits.
        _encodedBuffer = new byte[1275];
    }

    public void PutAudioFrame(ReadOnlySpan<float> bufferIn)
    {
        if (_encoder == null || _encodedBuffer == null)
        {
            return;
        }

        // Use actual input length to avoid reading beyond valid data
        int frameSize = bufferIn.Length;
        
        var encodedLength = _encoder.Encode(
            bufferIn,
            frameSize,
            _encodedBuffer,
            _encodedBuffer.Length
        );

        // A zero result carries no data to send, so nothing is forwarded.
        if (encodedLength > 0)
        {
            _sink.ProcessCompressedFrame(_encodedBuffer.AsSpan(0, encodedLength));
        }
    }

    public void Reset()
    {
        _encoder?.ResetState();
    }

    public void Dispose()
    {
        _encoder?.Dispose();
    }
}
