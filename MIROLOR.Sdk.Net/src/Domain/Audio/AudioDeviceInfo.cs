/*
 * Describes one audio device by identifier, name, default flag and device type, compared by value.
 */
namespace MIROLOR.Sdk.Net.Domain.Audio;
public sealed record AudioDeviceInfo(string Id, string Name, bool IsDefault, AudioDeviceType DeviceType);
