/*
 * Exposes one output of a radio simulation as a sample source. Each frame request is forwarded to
 * the simulation together with the headset flag fixed at construction. Once the weakly referenced
 * simulation has been collected, silence is written instead. Every call reports Ok.
 */
using MIROLOR.Sdk.Net.Core.Audio.Abstractions;
using MIROLOR.Sdk.Net.Core.Voice;
using MIROLOR.Sdk.Net.Domain;
using MIROLOR.Sdk.Net.Domain.Audio;

namespace MIROLOR.Sdk.Net.Core.Audio;

class OutputAudioDevice : ISampleSource
{
    private readonly WeakReference<RadioSimulation> _radio;
    private readonly bool _onHeadset;


    public OutputAudioDevice(RadioSimulation radio, bool onHeadset)
    {
        _radio = new(radio);
        _onHeadset = onHeadset;
    }

    SourceStatus ISampleSource.GetAudioFrame(Span<float> bufferOut)
    {
        if (_radio.TryGetTarget(out var radioSimulation))
        {
            radioSimulation.GetAudioFrame(bufferOut, _onHeadset);
        }
        else
        {
            bufferOut.Clear();
        }

        return SourceStatus.Ok;
    }    
}
