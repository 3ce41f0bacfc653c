/*
 * Plays the app's sounds and picks the playback device they go to.
 */
using MIROLOR.Sdk.Net.Domain.Audio;

namespace Quamerio.Miretro.Sounds;

public interface ISoundManager : IDisposable
{
    void Play(SoundEvent sound);
    List<AudioDeviceInfo> GetAvailablePlaybackDevices();
    void SetOutputDevice(string deviceId);
}
