/*
 * Turns each block of samples into a 0 to 1 meter reading. The block's peak is converted to dB and
 * mapped linearly between the min and max dB. The reading is then smoothed over historySize blocks
 * and raised through VuLevelChanged.
 */
using MIROLOR.Sdk.Net.Domain.Audio;

namespace MIROLOR.Sdk.Net.Core.Audio.Processing;

internal class VuMeter
{
    private readonly RollingAverage _average;
    private readonly double _minDb;
    private readonly double _maxDb;

    public event EventHandler<double>? VuLevelChanged;

    public VuMeter(int historySize, double minDb = -40, double maxDb = 0)
    {
        _average = new RollingAverage(historySize);
        _minDb = minDb;
        _maxDb = maxDb;
    }

    public void AddSamples(ReadOnlySpan<float> samples)
    {
        float max = 0;
        for (var i = 0; i < samples.Length; i++)
        {
            max = Math.Max(max, Math.Abs(samples[i]));
        }

        // A silent block gives Log10(0), negative infinity, which the clamp turns into minDb. With
        // the defaults, a peak of 0.1 is -20 dB and maps to 0.5.
        var db = Math.Clamp(20 * Math.Log10(max), _minDb, _maxDb);

        var vu = (db - _minDb) / (_maxDb - _minDb);

        // clip small values
        if (vu < 0.3)
        {
            vu = 0;
        }

        // peg values to [0, 1]
        if (vu > 1.0)
        {
            vu = 1.0;
        }

        _average.AddDatum(vu);

        VuLevelChanged?.Invoke(this, _average.GetAverage());
    }
}
