/*
 * Plays a fixed sample array in frames of 960 samples, keeping the read position across calls. A
 * looping source wraps to the start and always fills the frame. A one-shot source pads its last
 * frame with silence and reports Closed on the following call. Reset rewinds the position only.
 */
using MIROLOR.Sdk.Net.Core.Audio.Abstractions;
using MIROLOR.Sdk.Net.Domain;
using MIROLOR.Sdk.Net.Domain.Audio;

namespace MIROLOR.Sdk.Net.Core.Audio.Sources;


internal class RecordedSampleSource : ISampleSource
{
    private readonly float[] _samples;
    private readonly bool _loop;
    private bool _play;
    private int _curPosition;

    public RecordedSampleSource(float[] samples, bool loop)
    {
        _samples = samples ?? throw new ArgumentNullException(nameof(samples));
        _loop = loop;
        _play = true;
        _curPosition = 0;
    }
    

    public SourceStatus GetAudioFrame(Span<float> bufferOut)
    {
        var numCopied = 0;


        if (_play == false)
        {
            return SourceStatus.Closed;
        }

        var sampleLength = _samples.Length;

        do
        {
            // reset back to the start, if we are playing continuously
            if (_loop && _curPosition >= sampleLength)
            {
                _curPosition = 0;
            }

            // The frame size is fixed at 960 whatever the length of bufferOut, so bufferOut must
            // hold at least 960 samples. Example: 1000 looping samples at position 900 copy 100,
            // wrap, then copy 860.
            var copyLength = Math.Min(960 - numCopied, sampleLength - _curPosition);

            // With an empty array, copyLength stays 0, so the loop stops after a single pass.
            _samples.AsSpan(_curPosition, copyLength).CopyTo(bufferOut[numCopied..]);
            _curPosition += copyLength;
            numCopied += copyLength;
        } while (_loop && sampleLength > 0 && numCopied < 960);

        if (numCopied < 960)
        {
            bufferOut[numCopied..].Clear();
        }

        // After this, the next call returns Closed without writing to bufferOut.
        if (_loop == false && _curPosition >= _samples.Length)
        {
            _play = false;
        }

        return SourceStatus.Ok;
    }

    public void Reset()
    {
        _curPosition = 0;
    }
}
