/*
 * Levels a block of float samples in place toward a target loudness. Process measures the block's
 * RMS through a DC-blocking filter, then updates an adaptive noise floor and a hysteresis gate
 * from that RMS. It picks one desired gain per block, ramps the running gain toward it sample by
 * sample, and soft-limits the result. Filter, gain, gate and floor state persist between calls, so
 * blocks must arrive in stream order. UpdateSettings recomputes the derived values and pulls
 * existing state into the new ranges, while Reset restores the starting state.
 */
using System.Runtime.CompilerServices;
using MIROLOR.Sdk.Net.Domain.Audio;

namespace MIROLOR.Sdk.Net.Core.Audio.Processing;

internal sealed class AutoGainControl
{
    private readonly int _sampleRate;
    private AutoGainControlSettings _settings;

    private double _attackCoeff;
    private double _releaseCoeff;
    private double _targetLinear;
    private double _maxBoostLinear;
    private double _minCutLinear;
    private double _gateOpenLinear;
    private double _gateCloseLinear;
    private double _noiseFloorLinear;
    private double _limiterCeiling;
    private double _adaptiveNoiseFloor;

    private bool _gateOpen;
    private double _currentGain = 1.0;

    private double _dcX1;
    private double _dcY1;

    public AutoGainControl(int sampleRate, AutoGainControlSettings settings)
    {
        if (sampleRate <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(sampleRate));
        }

        _sampleRate = sampleRate;
        _settings = settings;

        RecalculateCoefficients();
        // The adaptive floor starts at the configured minimum floor.
        _adaptiveNoiseFloor = _noiseFloorLinear;
    }

    public void UpdateSettings(AutoGainControlSettings settings)
    {
        _settings = settings;
        RecalculateCoefficients();
        // New settings may narrow the boost and cut range, so the running gain and the floor are
        // clamped into the new limits rather than left outside them.
        if (_currentGain > _maxBoostLinear)
        {
            _currentGain = _maxBoostLinear;
        }
        if (_currentGain < _minCutLinear)
        {
            _currentGain = _minCutLinear;
        }
        if (_adaptiveNoiseFloor < _noiseFloorLinear)
        {
            _adaptiveNoiseFloor = _noiseFloorLinear;
        }
    }

    public void Reset()
    {
        _currentGain = 1.0;
        _adaptiveNoiseFloor = _noiseFloorLinear;
        _gateOpen = false;
        _dcX1 = 0.0;
        _dcY1 = 0.0;
    }

    public void Process(Span<float> samples)
    {
        // A disabled or empty block leaves the samples untouched; the empty check also avoids
        // dividing by zero in the RMS step.
        if (!_settings.Enabled || samples.Length == 0)
        {
            return;
        }

        // Remove DC offset and measure RMS using a single DC-blocking filter state.
        double energy = 0.0;
        double dcX1 = _dcX1;
        double dcY1 = _dcY1;
        for (int i = 0; i < samples.Length; i++)
        {
            double x = samples[i];
            // One-pole high-pass, y = x - x_prev + 0.995 * y_prev. A constant input of 0.2 gives
            // 0.2 on the first sample and then decays by 0.995 per sample, so an offset drops out
            // of the energy. Only the measurement uses the filtered value; the samples are not
            // changed here.
            double filtered = x - dcX1 + 0.995 * dcY1;
            dcX1 = x;
            dcY1 = filtered;
            energy += filtered * filtered;
        }

        // Filter history carries over to the next call, so block edges add no step to the
        // measurement.
        _dcX1 = dcX1;
        _dcY1 = dcY1;

        double rmsLinear = Math.Sqrt(energy / samples.Length);

        // Adaptive noise floor tracking with fast attack and slow release.
        if (rmsLinear < _adaptiveNoiseFloor)
        {
            // A falling level pulls the floor down quickly, by a quarter of the gap per block.
            _adaptiveNoiseFloor += (rmsLinear - _adaptiveNoiseFloor) * 0.25;
        }
        else
        {
            // A rising level lifts the floor by only 0.05% of the gap per block, so sustained
            // speech barely moves it.
            _adaptiveNoiseFloor += (rmsLinear - _adaptiveNoiseFloor) * 0.0005;
        }

        if (_adaptiveNoiseFloor < _noiseFloorLinear)
        {
            _adaptiveNoiseFloor = _noiseFloorLinear;
        }

        // Hysteresis: the gate opens above the open level and closes only below the close level,
        // which RecalculateCoefficients keeps at or under the open level.
        if (_gateOpen)
        {
            if (rmsLinear < _gateCloseLinear)
            {
                _gateOpen = false;
            }
        }
        else if (rmsLinear > _gateOpenLinear)
        {
            _gateOpen = true;
        }

        // With the gate closed, or the level within 5% of the floor, the gain is held where it is
        // instead of chasing noise.
        double desiredGain = _currentGain;
        if (_gateOpen && rmsLinear > _adaptiveNoiseFloor * 1.05)
        {
            // Example: a target of -20 dBFS is 0.1. An RMS of 0.02 asks for a gain of 5, which is
            // clamped to 3.98 when MaxBoostDb is 12.
            desiredGain = _targetLinear / rmsLinear;
            if (desiredGain > _maxBoostLinear)
            {
                desiredGain = _maxBoostLinear;
            }
            else if (desiredGain < _minCutLinear)
            {
                desiredGain = _minCutLinear;
            }
        }

        double currentGain = _currentGain;
        double ceiling = _limiterCeiling;
        double invCeiling = 1.0 / ceiling;

        for (int i = 0; i < samples.Length; i++)
        {
            // A lower desired gain uses the attack coefficient, so cuts follow AttackMs and boosts
            // follow ReleaseMs.
            double coeff = (desiredGain < currentGain) ? _attackCoeff : _releaseCoeff;
            currentGain += (desiredGain - currentGain) * coeff;

            double value = samples[i] * currentGain;

            // Limiter keeps peak level below configured ceiling.
            value *= invCeiling;
            // Normalize to the ceiling, clip to ±1, then apply 1.5v - 0.5v³. This curve reaches 1
            // at v = 1 with zero slope, so peaks land on the ceiling. Example: v = 0.5 gives
            // 0.6875, which becomes about 0.674 at a ceiling of 0.98.
            value = value > 1.0 ? 1.0 : (value < -1.0 ? -1.0 : value);
            value = 1.5 * value - 0.5 * value * value * value;

            samples[i] = (float)(value * ceiling);
        }

        _currentGain = currentGain;
    }

    private void RecalculateCoefficients()
    {
        var s = _settings;
        // Times are floored at 0.1 ms. The coefficient is 1 - e^(-1/(t*fs)). For 10 ms at 48 kHz,
        // t*fs = 480, giving about 0.00208 per sample.
        double attackSeconds = Math.Max(s.AttackMs, 0.1) * 0.001;
        double releaseSeconds = Math.Max(s.ReleaseMs, 0.1) * 0.001;
        _attackCoeff = 1.0 - Math.Exp(-1.0 / (attackSeconds * _sampleRate));
        _releaseCoeff = 1.0 - Math.Exp(-1.0 / (releaseSeconds * _sampleRate));

        // The target is floored at -120 dBFS. Boost and cut are read as non-negative dB, so the
        // boost limit stays at or above 1 and the cut limit at or below 1.
        _targetLinear = DbToLinear(Math.Max(s.TargetDbFs, -120.0));
        _maxBoostLinear = DbToLinear(Math.Max(s.MaxBoostDb, 0.0));
        // Example: MaxCutDb 6 gives 10^(-0.3), about 0.501.
        _minCutLinear = DbToLinear(-Math.Max(s.MaxCutDb, 0.0));

        double openDb = s.GateOpenDb;
        // Capping the close level at the open level keeps the gate's thresholds from being
        // inverted.
        double closeDb = Math.Min(s.GateCloseDb, openDb);
        _gateOpenLinear = DbToLinear(openDb);
        _gateCloseLinear = DbToLinear(closeDb);
        _noiseFloorLinear = DbToLinear(s.NoiseFloorDb);

        // A ceiling outside (0, 1] falls back to 0.98; it must be positive because Process divides
        // by it.
        _limiterCeiling = s.LimiterCeiling > 0.0 && s.LimiterCeiling <= 1.0
            ? s.LimiterCeiling
            : 0.98;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    private static double DbToLinear(double db)
    {
        // Amplitude is 10^(dB/20): -20 dB gives 0.1 and 6 dB gives about 1.995.
        return Math.Pow(10.0, db * 0.05);
    }
}
