/*
 * Enums naming an audio device's direction, its playback output route, and the playback channel.
 */
using MIROLOR.Sdk.Net.Domain.Session;

namespace MIROLOR.Sdk.Net.Domain.Audio;

public enum AudioDeviceType { Playback, Capture }

public enum PlaybackDeviceRoute { Speaker, Headset, Both }

public enum PlaybackChannel { Both, Left, Right }
