namespace Quamerio.Miretro.Events;

/// <summary>
/// Closes the private chat with To; PublishToXplane also closes it in the simulator.
/// </summary>
public record CloseChatSession(
    string To,
    bool PublishToXplane);
