namespace MIROLOR.Sdk.Net.Core.Audio.Processing;

/// <summary>
/// Fixed-window mean kept incrementally in O(1) per datum; the window starts filled with zeros.
/// </summary>
internal class RollingAverage
{
    private readonly int _averageWindow;
    private readonly List<double> _data;

    private int _dOffset;
    private double _rollingAverage;

    /// <summary>
    /// Creates a rolling average over the given window length.
    /// </summary>
    /// <param name="length">The window length.</param>
    /// <exception cref="ArgumentException">The window length is less than or equal to 0.</exception>
    public RollingAverage(int length)
    {
        if (length <= 0)
        {
            throw new ArgumentException("Window length must be positive", nameof(length));
        }

        _averageWindow = length;
        _data = new double[length].ToList();
        _dOffset = 0;
        _rollingAverage = 0;
    }

    /// <summary>
    /// Adds a datum.
    /// </summary>
    /// <param name="next">The next value to be added.</param>
    /// <returns>The current rolling average value.</returns>
    public double AddDatum(double next)
    {
        // Subtracts the value being overwritten, so the first results are averaged over the full
        // window, zeros included.
        _rollingAverage += (next - _data[_dOffset]) / (double)_averageWindow;

        _data[_dOffset] = next;
        _dOffset = (_dOffset + 1) % _averageWindow;
        return _rollingAverage;
    }

    public double GetAverage()
    {
        return _rollingAverage;
    }
}
