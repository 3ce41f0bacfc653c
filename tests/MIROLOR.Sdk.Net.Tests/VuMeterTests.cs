/*
 * Feeds a meter fifteen 960-sample frames of one constant amplitude and checks that the last level
 * it reports stays within 0 to 1.
 */
using MIROLOR.Sdk.Net.Core.Audio.Processing;

namespace MIROLOR.Sdk.Net.Tests;

public class VuMeterTests
{
    private static double Level(float amplitude)
    {
        var meter = new VuMeter(15, -40d, 0d);
        double level = -1;
        meter.VuLevelChanged += (_, value) => level = value;
        var frame = Enumerable.Repeat(amplitude, 960).ToArray();
        for (var i = 0; i < 15; i++) meter.AddSamples(frame);
        return level;
    }

    [Fact]
    public void LevelStaysWithinZeroToOne()
    {
        Assert.Equal(0, Level(0f));
        Assert.Equal(0, Level(0.005f));
        // 0.2512 is about -12 dB, which is 0.7 of the way from -40 to 0.
        Assert.Equal(0.7, Level(0.2512f), 2);
        Assert.Equal(1, Level(4f), 6);
    }
}
