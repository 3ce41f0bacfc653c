namespace MIROLOR.Sdk.Net.Domain.Events;

/// <summary>
/// Base class for MIROLOR client event arguments.
/// </summary>
public abstract class MirolorClientEventArgs : EventArgs
{
    /// <summary>
    /// Captured once in UTC when the event data is created.
    /// </summary>
    private readonly DateTimeOffset _timestamp = DateTimeOffset.UtcNow;
}
