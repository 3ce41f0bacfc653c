using System;
using System.Numerics;
using System.Runtime.CompilerServices;

namespace MIROLOR.Sdk.Net.Core.Audio.Effects;

/// <summary>
/// Distort audio effect.
/// 
/// Processes the signal in overlapping chunks of time, mixes in
/// random noise and applies an equalizer on the Discrete Fourier
/// Transform (DFT) of each chunk.
/// 
/// Uses a normalizing compressor and some distortion to make voices 
/// sound more intelligible.
/// </summary>
public sealed class Distort
{
    /// <summary>
    /// Each chunk covers 20 ms of new signal. At 48000 Hz that is 960 samples, so the chunk size is
    /// 960 + 600 = 1560. At 44100 Hz it is 882 + 600 = 1482.
    /// </summary>
    private const int ChunkMs = 20;
    /// <summary>
    /// This many samples at the start of every chunk are crossfaded with the tail of the previous
    /// chunk. It must stay below the chunk size.
    /// </summary>
    private const int EdgeBlend = 600;
    private const double Target = 0.7;
    private const double AdditionalDistortion = 2.3;

    private ulong _s0, _s1, _s2, _s3;
    private double _rms;
    
    private double _noiseLevel;
    private double _noiseLevelCur;
    private double _noiseLevelTarget;
    
    /// <summary>
    /// Gain state starts at 1.0 so the first samples pass without attenuation.
    /// </summary>
    private double _comprEnergy = 1.0;
    private double _amplify = 1.0;
    private double _amplifyCur = 1.0;
    
    private readonly int _chunkSize;
    private readonly int _convSize;

    private readonly Complex[] _chirp;
    private readonly Complex[] _convFft;

    private readonly Complex[] _fftBuf;
    private readonly Complex[] _blBuf;

    /// <summary>
    /// Alternates between 0 and 1 per chunk, so the noise target is re-drawn on every second chunk.
    /// </summary>
    private int _chunkAb;
    private float[] _inBuf = Array.Empty<float>();
    private int _inBufFill;

    private readonly float[] _eqOut;
    private readonly double[] _eqGain;

    private float[] _outBuf = Array.Empty<float>();
    private int _outBufFill;
    /// <summary>
    /// _outBufFill counts final samples. _outBufFillAct also includes the EdgeBlend tail that the
    /// next chunk will still crossfade over.
    /// </summary>
    private int _outBufFillAct;
    private int _outBufBlendTail;

    /// <summary>
    /// Creates a new Distort audio effect instance.
    /// 
    /// The effect is initialized with a seed and two buffers.
    /// The buffers are allocated here as well.
    /// 
    /// Buffer sizes will be rounded to 2^n due to the used FFT.
    /// The amount of randomization is also depending on sample rate.
    /// </summary>
    /// <param name="sampleRate">
    /// Sample rate.
    /// </param>
    /// <exception cref="ArgumentException">
    /// Thrown when the sample rate is neither 44100 nor 48000.
    /// </exception>
    /// <exception cref="InvalidOperationException">
    /// Thrown when the chunk size is not greater than the edge blend length.
    /// </exception>
    public Distort(uint sampleRate)
    {
        if (sampleRate != 44100 && sampleRate != 48000)
        {
            throw new ArgumentException($"Sample rate must be 44100 or 48000, got {sampleRate}.", nameof(sampleRate));
        }

        // For both accepted rates the division is exact: 960000 / 1000 = 960 and 882000 / 1000 =
        // 882.
        int signalLength = (int)((sampleRate * ChunkMs) / 1000);
        _chunkSize = signalLength + EdgeBlend;

        // Seed via splitmix64
        ulong seed = (ulong)DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        _s0 = SplitMix64(ref seed);
        _s1 = SplitMix64(ref seed);
        _s2 = SplitMix64(ref seed);
        _s3 = SplitMix64(ref seed);

        if (_chunkSize <= EdgeBlend)
        {
            throw new InvalidOperationException(
                $"Chunk size {_chunkSize} must be greater than EdgeBlend {EdgeBlend}.");
        }

        int n = _chunkSize;
        // Bluestein needs a linear convolution of length 2n - 1, padded to a power of two for the
        // radix-2 FFT. For n = 1560: 3119 is padded to 4096. For n = 1482: 2963 is also padded to
        // 4096.
        int convSize = NextPow2((2 * n) - 1);
        _convSize = convSize;

        _chirp = new Complex[n];
        _convFft = new Complex[convSize];

        _fftBuf = new Complex[n];
        _blBuf = new Complex[convSize];

        _eqOut = new float[n];
        _eqGain = new double[n];

        // The chirp and the kernel FFT depend only on n, so they are computed once here rather
        // than per chunk.
        PrecomputeBluestein(n, convSize);
        PrecomputeEqGain(n, (int)sampleRate);
    }

    /// <summary>
    /// Processes audio samples in-place, applying the full Distort chain:
    /// compressor → DFT coloration → chunk overlap.
    /// </summary>
    /// <param name="samples">
    /// Mutable span of interleaved float samples [-1.0, +1.0].
    /// </param>
    /// <param name="amplify">
    /// Software amplification multiplier.
    /// </param>
    /// <param name="noiseLevel">
    /// Noise amplitude [0.0, 1.0].
    /// </param>
    public void Process(Span<float> samples, double amplify, double noiseLevel)
    {
        _amplify = amplify;
        _noiseLevel = noiseLevel;

        int numSamples = samples.Length;

        // Grow input buffer if needed
        int required = _inBufFill + numSamples;
        // Headroom of one extra chunk avoids reallocating on every call. Existing unprocessed
        // samples are preserved.
        if (required > _inBuf.Length)
        {
            float[] newBuf = new float[required + _chunkSize];
            _inBuf.AsSpan(0, _inBufFill).CopyTo(newBuf);
            _inBuf = newBuf;
        }

        // Append snapshot of incoming samples
        samples[..numSamples].CopyTo(_inBuf.AsSpan(_inBufFill));

        // Only the newly appended samples are compressed. The compressor state carries across
        // calls, so each sample passes through it exactly once.
        ApplyCompressor(_inBuf.AsSpan(_inBufFill, numSamples));

        _inBufFill += numSamples;

        ProcessChunks();

        // Output lags input by one chunk. Until that much audio has accumulated, the caller
        // receives silence.
        int outputAvailable = Math.Max(0, _outBufFill + _inBufFill - _chunkSize);

        // Not enough data yet — fill with silence, return early
        if (outputAvailable < numSamples)
        {
            samples.Clear();
            return;
        }

        int toEmit = Math.Min(numSamples, _outBufFillAct);

        if (toEmit > 0)
        {
            _outBuf.AsSpan(0, toEmit).CopyTo(samples);

            // Shift remaining output buffer content back
            int remaining = _outBufFillAct - toEmit;
            if (remaining > 0)
            {
                // Keeps the unsent output, including the blend tail, at the start of the buffer.
                // The counters below are reduced by the same amount so they stay aligned with it.
                _outBuf.AsSpan(toEmit, remaining).CopyTo(_outBuf);
            }

            _outBufFill = Math.Max(0, _outBufFill - toEmit);
            _outBufBlendTail = Math.Max(0, _outBufBlendTail - toEmit);
            _outBufFillAct = Math.Max(0, _outBufFillAct - toEmit);
        }

        // Pad remainder with zeroes
        if (toEmit < numSamples)
        {
            samples[toEmit..].Clear();
        }
    }

    /// <summary>
    /// Resets all internal audio buffers and per-chunk state
    /// to their defaults.
    /// </summary>
    public void ClearBuffers()
    {
        _inBufFill = 0;
        _outBufFill = 0;
        _outBufFillAct = 0;
        _outBufBlendTail = 0;
        _comprEnergy = 1.0;
        _rms = 0.0;
        _noiseLevelCur = 0.0;
        _noiseLevelTarget = 0.0;
        // Amplification snaps to the current setting instead of ramping from an old value after a
        // reset.
        _amplifyCur = _amplify;
        _chunkAb = 0;
    }

    /// <summary>
    /// Generates a random floating-point value in the interval [0, 1).
    /// </summary>
    /// <returns>
    /// A uniformly distributed floating-point value in [0, 1).
    /// </returns>
    public float NextNormalizedFloat()
    {
        return Random.Shared.NextSingle();
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static void FilterIn(ref double oldVal, double newVal, double dt, double lag)
    {
        // This is a one-pole low-pass step: it moves dt/lag of the way toward newVal. With dt = 1
        // and lag = 20, each call closes 5% of the gap.
        double d = oldVal;
        oldVal = oldVal + ((newVal - d) * (dt / lag));
        // If a step would jump past the target (dt/lag > 1), the value is clamped to the target,
        // so it never oscillates around it.
        if ((d < newVal && oldVal > newVal) ||
            (d > newVal && oldVal < newVal))
        {
            oldVal = newVal;
        }
    }

    private static ulong SplitMix64(ref ulong state)
    {
        state += 0x9E3779B97F4A7C15UL;
        ulong z = state;
        z = (z ^ (z >> 30)) * 0xBF58476D1CE4E5B9UL;
        z = (z ^ (z >> 27)) * 0x94D049BB133111EBUL;
        return z ^ (z >> 31);
    }

    /// <summary>
    /// Returns 1 for n &lt;= 1. Inputs here are at least 2n - 1 for n &gt; 600, so the loop always
    /// terminates well within int range.
    /// </summary>
    private static int NextPow2(int n)
    {
        int p = 1;
        while (p < n)
        {
            p <<= 1;
        }

        return p;
    }

    // ---- Radix-2 Cooley-Tukey FFT (in-place, complex) ----

    /// <summary>
    /// Radix-2 Cooley-Tukey Fast Fourier Transform (forward, in-place).
    /// </summary>
    /// <param name="buf">
    /// Complex input/output buffer. Length must be a power of 2.
    /// </param>
    private static void Radix2Fft(Complex[] buf)
    {
        int n = buf.Length;

        // Bit-reversal permutation
        for (int i = 1, j = 0; i < n; ++i)
        {
            int bit = n >> 1;
            for (; (j & bit) != 0; bit >>= 1)
            {
                j ^= bit;
            }
            j ^= bit;

            if (i < j)
            {
                (buf[j], buf[i]) = (buf[i], buf[j]);
            }
        }

        // Butterfly stages
        for (int len = 2; len <= n; len <<= 1)
        {
            double angle = -2.0 * Math.PI / len;
            Complex wlen = new(Math.Cos(angle), Math.Sin(angle));

            for (int i = 0; i < n; i += len)
            {
                Complex w = Complex.One;

                for (int k = 0; k < len / 2; k++)
                {
                    Complex u = buf[i + k];
                    Complex v = buf[i + k + (len / 2)] * w;

                    buf[i + k] = u + v;
                    buf[i + k + (len / 2)] = u - v;

                    w *= wlen;
                }
            }
        }
    }

    /// <summary>
    /// Radix-2 Cooley-Tukey Fast Fourier Transform (inverse, in-place).
    /// </summary>
    /// <param name="buf">
    /// Complex input/output buffer. Length must be a power of 2.
    /// </param>
    private static void Radix2IfftNorm(Complex[] buf)
    {
        // The inverse is computed as conj(FFT(conj(x))) / n, which reuses the forward transform.
        int n = buf.Length;
        for (int i = 0; i < n; i++)
        {
            buf[i] = Complex.Conjugate(buf[i]);
        }

        Radix2Fft(buf);
        double invN = 1.0 / n;
        for (int i = 0; i < n; i++)
        {
            buf[i] = Complex.Conjugate(buf[i]) * invN;
        }
    }

    private void ProcessChunks()
    {
        int inIndex = 0;
        // Chunks overlap by EdgeBlend. Each step consumes only chunkSize - EdgeBlend input
        // samples, so the last EdgeBlend input samples are processed again as the start of the
        // next chunk.
        while (inIndex + _chunkSize <= _inBufFill)
        {
            // new noise level randomized every 2nd chunk
            if (_chunkAb == 0) RandomizeNoise(_chunkSize);

            ApplyEq(_inBuf.AsSpan(inIndex, _chunkSize), _eqOut);

            // linearly fade-in out data buffer and take over to equalized data
            if (_outBufFillAct != 0)
            {
                for (int i = 0; i < EdgeBlend; ++i)
                {
                    float x = _outBuf[_outBufBlendTail + i];
                    // Linear crossfade: weight 0 keeps the old tail sample and weight (599/600) is
                    // almost fully the new chunk.
                    _eqOut[i] = x + ((_eqOut[i] - x) * (i / (float)EdgeBlend));
                }
            }

            int needed = _outBufFill + _chunkSize;
            if (needed > _outBuf.Length)
            {
                float[] newBuf = new float[needed + _chunkSize];
                // Copies _outBufFillAct rather than _outBufFill, so the pending blend tail
                // survives the reallocation.
                if (_outBufFillAct > 0)
                {
                    _outBuf.AsSpan(0, _outBufFillAct).CopyTo(newBuf);
                }

                _outBuf = newBuf;
            }

            _eqOut.AsSpan(0, _chunkSize).CopyTo(_outBuf.AsSpan(_outBufFill));
            // edge blend part can be overwritten later, so we don't want to
            //    increase this buffer's fill value
            _outBufFill += _chunkSize - EdgeBlend;

            _outBufBlendTail = _outBufFill;
            _outBufFillAct = _outBufFill + EdgeBlend;

            inIndex += _chunkSize - EdgeBlend;
            _chunkAb ^= 1;
        }

        // Consume processed input
        inIndex = Math.Min(inIndex, _inBufFill);
        if (inIndex > 0)
        {
            int remaining = _inBufFill - inIndex;
            if (remaining > 0)
            {
                _inBuf.AsSpan(inIndex, remaining).CopyTo(_inBuf);
            }

            _inBufFill = remaining;
        }
    }

    private void ApplyCompressor(Span<float> samples)
    {
        for (int i = 0; i < samples.Length; i++)
        {
            // Levels are measured relative to Target, so a peak of 0.7 reads as 1.0.
            double sample = Math.Abs(samples[i]) / Target;

            // Two low-pass filters to model energy in the signal
            double rmsLagMs = sample > _rms ? 20.0 : 2000.0;
            FilterIn(ref _rms, sample, 1.0, rmsLagMs);

            // Normalize: if the signal is too loud, reduce the gain
            double clampedRms = _rms > 1.0 ? Math.Clamp(1.0 / _rms, 0.2, 1.0) : 1.0;

            double comprLag = clampedRms < _comprEnergy ? 40.0 : 2000.0;

            FilterIn(ref _comprEnergy, clampedRms, 1.0, comprLag);

            // The output is hard-clamped to [-1, 1] in case the gain has not yet caught up with a
            // sudden peak.
            samples[i] = (float)Math.Clamp(samples[i] * _comprEnergy, -1.0, 1.0);
        }
    }

    private void RandomizeNoise(int numSamples)
    {
        // The target varies uniformly between 50% and 150% of the requested noise level.
        _noiseLevelTarget = _noiseLevel *
            (1.0 + ((NextRand() / (ulong.MaxValue + 1.0)) - 0.5));
    }

    private void ApplyEq(ReadOnlySpan<float> inSamples, Span<float> outSamples)
    {
        int numSamples = _chunkSize;

        // load data into complex vector
        double noiseLevelLagMs = numSamples * 2.0;

        for (int i = 0; i < numSamples; i++)
        {
            FilterIn(ref _amplifyCur, _amplify, 1.0, 240.0);

            FilterIn(ref _noiseLevelCur, _noiseLevelTarget, 1.0, noiseLevelLagMs);

            // The low 16 bits are reinterpreted as signed, giving uniform noise in [-1, 1).
            double nrand = (short)(NextRand() & 0xFFFF) / 32768.0;
            _fftBuf[i] = new(
                (_amplifyCur * inSamples[i]) + (nrand * _noiseLevelCur * 0.5),
                0.0);
        }

        // Forward DFT (Bluestein)
        ForwardDft();

        // apply precomputed EQ gain
        for (int i = 0; i < numSamples; i++)
        {
            // The DFT is not scaled, so the gains are divided by the chunk size in
            // PrecomputeEqGain.
            _fftBuf[i] *= _eqGain[i];
        }

        // inverse DFT (Bluestein) → time domain
        InverseDftNorm();

        for (int i = 0; i < numSamples; ++i)
        {
            // Tanh soft-clipping after the 2.3x boost adds distortion and keeps the output within
            // (-1, 1).
            double a = _fftBuf[i].Real * AdditionalDistortion;
            outSamples[i] = (float)Math.Tanh(a);
        }
    }

    /// <summary>
    /// This is the Bluestein algorithm. A length-n DFT is computed as chirp, times a power-of-two
    /// convolution with the conjugate chirp, times chirp again. This allows chunk sizes that are
    /// not powers of two.
    /// </summary>
    private void ForwardDft()
    {
        int n = _chunkSize;

        // convolution
        for (int i = 0; i < n; i++)
        {
            _blBuf[i] = _fftBuf[i] * _chirp[i];
        }

        // Zero-padding is required. Otherwise stale data from the previous chunk would leak into
        // the convolution.
        for (int i = n; i < _convSize; i++)
        {
            _blBuf[i] = Complex.Zero;
        }

        Radix2Fft(_blBuf);

        for (int i = 0; i < _convSize; i++)
        {
            _blBuf[i] *= _convFft[i];
        }

        Radix2IfftNorm(_blBuf);
        for (int i = 0; i < n; i++)
        {
            _fftBuf[i] = _blBuf[i] * _chirp[i];
        }
    }

    /// <summary>
    /// The inverse uses the conjugation trick around ForwardDft and is scaled by 1/n.
    /// </summary>
    private void InverseDftNorm()
    {
        int n = _chunkSize;
        for (int i = 0; i < n; i++)
        {
            _fftBuf[i] = Complex.Conjugate(_fftBuf[i]);
        }

        ForwardDft();

        double invN = 1.0 / n;
        for (int i = 0; i < n; i++)
        {
            _fftBuf[i] = Complex.Conjugate(_fftBuf[i]) * invN;
        }
    }

    private void PrecomputeBluestein(int signalLength, int fftLength)
    {
        for (int k = 0; k < signalLength; k++)
        {
            double angle = -Math.PI * k * k / signalLength;
            _chirp[k] = new(Math.Cos(angle), Math.Sin(angle));
        }

        // The kernel is symmetric: index k and index fftLength - k hold the same value, which
        // gives a circular convolution equal to the linear one.
        _blBuf[0] = Complex.One;
        for (int k = 1; k < signalLength; k++)
        {
            double angle = Math.PI * k * k / signalLength;
            Complex conj = new(Math.Cos(angle), Math.Sin(angle));
            _blBuf[k] = conj;
            _blBuf[fftLength - k] = conj;
        }

        Radix2Fft(_blBuf);
        Array.Copy(_blBuf, _convFft, fftLength);
        // _blBuf is reused as scratch per chunk, so it is cleared after the kernel is saved.
        Array.Clear(_blBuf, 0, fftLength);
    }

    private void PrecomputeEqGain(int fftSize, int sampleRate)
    {
        // Maps a frequency to a DFT bin. At 48000 Hz with 1560 bins, 300 Hz becomes bin 9.75.
        static double Slot(double hz, int fftSize, int sampleRate) =>
            (hz / sampleRate) * fftSize;

        // These are the gain breakpoints for the voice band, roughly 300 to 3000 Hz. The points
        // near the sample rate mirror the same curve onto the negative-frequency bins. The Y values are
        // multiplied by fftSize and then divided out again below, so the peak gain is 1.6.
        var pts = new[]
        {
            (Slot(   0.0, fftSize, sampleRate), 0.0                   ),
            (Slot( 240.0, fftSize, sampleRate), 0.0                   ),
            (Slot( 300.0, fftSize, sampleRate), 1.4 * fftSize         ),
            (Slot(1700.0, fftSize, sampleRate), 1.6 * fftSize         ),
            (Slot(3000.0, fftSize, sampleRate), 1.0 * fftSize         ),
            (Slot(3500.0, fftSize, sampleRate), 0.0                   ),
            (Slot(sampleRate - 3500.0, fftSize, sampleRate), 0.0                  ),
            (Slot(sampleRate - 3000.0, fftSize, sampleRate), 1.0 * fftSize        ),
            (Slot(sampleRate - 1700.0, fftSize, sampleRate), 1.6 * fftSize        ),
            (Slot(sampleRate -  300.0, fftSize, sampleRate), 1.4 * fftSize        ),
            (Slot(sampleRate -  240.0, fftSize, sampleRate), 0.0                  ),
            (Slot(sampleRate -    0.0, fftSize, sampleRate), 0.0                  )
        };

        for (int i = 0; i < fftSize; i++)
        {
            _eqGain[i] = FxLinMulti(i, pts) / fftSize;
        }
    }

    private static double FxLinMulti(double x, ReadOnlySpan<(double X, double Y)> pts)
    {
        // Piecewise linear interpolation over points sorted by X. Points past the last X are
        // extrapolated from the final segment.
        for (int i = 0; i + 1 < pts.Length; i++)
        {
            (double x0, double y0) = pts[i];
            (double x1, double y1) = pts[i + 1];

            if (x <= x1 || i + 2 == pts.Length)
            {
                return y0 + ((x - x0) * (y1 - y0) / (x1 - x0));
            }
        }

        return 0.0;
    }

    /// <summary>
    /// xoshiro256** pseudo random number generator.
    /// </summary>
    private ulong NextRand()
    {
        ulong result = BitOperations.RotateLeft(_s0 + _s3, 23) + _s0;

        ulong tmp = _s1 << 17;

        _s2 ^= _s0;
        _s3 ^= _s1;
        _s1 ^= _s2;
        _s0 ^= _s3;
        _s2 ^= tmp;
        _s3 = BitOperations.RotateLeft(_s3, 45);

        return result;
    }
}
