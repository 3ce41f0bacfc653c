using MIROLOR.Sdk.Net.Core.Audio.Abstractions;
using MIROLOR.Sdk.Net.Domain.Audio;

namespace MIROLOR.Sdk.Net.Core.Audio.Sources;

/// <summary>
/// Synthetic sine wave tone generator.
/// </summary>
internal class SineToneSource : ISampleSource
{
    private const double TwoPi = Math.PI * 2.0;

    private readonly double _phaseIncrement;
    private readonly float _gain;

    private double _phase;

    /// <summary>
    /// Initializes a new instance of the <see cref="SineToneSource"/> class.
    /// </summary>
    /// <param name="frequencyHz">Frequency, in Hz.</param>
    /// <param name="gain">Output gain.</param>
    public SineToneSource(double frequencyHz, float gain = 1.0f)
    {
        const int sampleRate = 48_000;

        // Assumes 48 kHz output; for example 1000 Hz gives a step of 2π·1000/48000 ≈ 0.1309 rad
        // per sample.
        _phaseIncrement = TwoPi * frequencyHz / sampleRate;
        _gain = gain;
        _phase = 0.0;
    }

    /// <inheritdoc />
    public SourceStatus GetAudioFrame(Span<float> bufferOut)
    {
        for (int i = 0; i < bufferOut.Length; i++)
        {
            // Gain is applied directly, so values above 1.0 produce samples outside [-1, 1].
            bufferOut[i] = (float)(_gain * Math.Sin(_phase));

            _phase += _phaseIncrement;
            // Wrapping keeps the phase small so precision does not drift over long playback; one
            // subtraction is enough only while the step is below 2π, i.e. frequency under 48 kHz.
            if (_phase >= TwoPi)
            {
                _phase -= TwoPi;
            }
        }

        return SourceStatus.Ok;
    }

    /// <summary>
    /// Resets the oscillator phase.
    /// </summary>
    public void Reset()
    {
        _phase = 0.0;
    }
}
