namespace Quamerio.Miretro.Ui.MessagesArea;

/// <summary>
/// Kind of a messages-tab line; it picks the line's colour and is sent to the simulator as its
/// int value.
/// </summary>
public enum MessageType
{
    Server,
    IncomingPrivate,
    OutgoingPrivate,
    IncomingRadioPrimary,
    IncomingRadioSecondary,
    OutgoingRadio,
    Broadcast,
    Wallop,
    Info,
    Notes,
    Warning,
    Error
}
