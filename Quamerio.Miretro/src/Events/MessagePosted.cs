using Quamerio.Miretro.Ui.MessagesArea;

namespace Quamerio.Miretro.Events;

/// <summary>
/// A line for the messages tab; PublishToXplane also shows it in the simulator.
/// </summary>
public record MessagePosted(
    string Message,
    MessageType Type,
    bool PublishToXplane);
