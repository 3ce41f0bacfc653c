/*
 * Holds one output's effect sources: an optional click sample, sine tones constructed with 180 and
 * 400, and a Distort constructed with 48000.
 */
using MIROLOR.Sdk.Net.Core.Audio.Effects;
using MIROLOR.Sdk.Net.Core.Audio.Sources;

namespace MIROLOR.Sdk.Net.Core.Voice.Models;

internal sealed class RadioOutputFxState {
    public RecordedSampleSource? Click { get; set; }
    public SineToneSource BlockTone { get; } = new(180);
    public SineToneSource AcBusTone { get; } = new(400);
    public Distort Distort { get; } = new(48000);
}
