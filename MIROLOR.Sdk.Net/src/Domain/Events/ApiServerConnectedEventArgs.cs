namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Event data raised when connected to the API server.
/// </summary>
public sealed class ApiServerConnectedEventArgs : MirolorClientEventArgs;
