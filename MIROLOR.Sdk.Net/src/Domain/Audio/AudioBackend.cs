/*
 * Lists audio backends by name, with None as the first, zero value.
 */
namespace MIROLOR.Sdk.Net.Domain.Audio;

public enum AudioBackend
{
    None,
    Wasapi,
    DirectSound,
    WinMM,
    CoreAudio,
    Sndio,
    Audio4,
    OSS,
    PulseAudio,
    Alsa,
    Jack,
    AAudio,
    OpenSl,
    WebAudio
}
