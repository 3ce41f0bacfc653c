using Quamerio.Miretro.Networking;

namespace Quamerio.Miretro.Events;

/// <summary>
/// The network connection moved to Status.
/// </summary>
public record NetworkConnectionStateChanged(
    NetworkConnectionStatus Status);
