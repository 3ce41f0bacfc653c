namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data raised when disconnected from the API server.
/// </summary>
public sealed class ApiServerDisconnectedEventArgs : MirolorClientEventArgs;
