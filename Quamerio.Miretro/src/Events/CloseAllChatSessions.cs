namespace Quamerio.Miretro.Events;

/// <summary>
/// Closes every private chat; PublishToXplane also closes them in the simulator.
/// </summary>
public record CloseAllChatSessions(
    bool PublishToXplane);
