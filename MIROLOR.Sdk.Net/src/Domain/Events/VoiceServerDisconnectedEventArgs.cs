namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data raised when disconnected from the voice server.
/// </summary>
public sealed class VoiceServerDisconnectedEventArgs : MirolorClientEventArgs;
