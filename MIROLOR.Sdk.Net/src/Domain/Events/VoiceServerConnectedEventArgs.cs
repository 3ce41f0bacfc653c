namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data raised when connected to the voice server.
/// </summary>
public sealed class VoiceServerConnectedEventArgs : MirolorClientEventArgs;
