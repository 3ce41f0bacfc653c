using System.Globalization;

namespace Quamerio.Miretro.Ui.Formatting;

/// <summary>
/// Radio frequencies are held in Hz. The network sends them as the kHz offset from 100 MHz, so
/// 22800 is 122.800 MHz.
/// </summary>
public static class FrequencyFormatter
{
    public static int FromNetwork(int frequency)
    {
        return (frequency + 100000) * 1000;
    }

    public static int ToNetwork(int hz)
    {
        return hz / 1000 - 100000;
    }

    /// <summary>
    /// A 25 kHz channel written with two decimals (122.82, 122.87) becomes the channel it names
    /// (122.825, 122.875), so both spellings of one channel compare equal.
    /// </summary>
    public static int Normalize(int hz)
    {
        return hz % 100_000 is 20_000 or 70_000 ? hz + 5_000 : hz;
    }

    public static string Format(int hz)
    {
        return (hz / 1_000_000.0).ToString("0.000", CultureInfo.InvariantCulture);
    }

    public static string FormatFromNetwork(int frequency)
    {
        return Format(FromNetwork(frequency));
    }

    public static string DescribeForLog(uint hz)
    {
        return $"{(hz / 1_000_000.0).ToString("0.000", CultureInfo.InvariantCulture)} MHz ({hz} Hz)";
    }
}
