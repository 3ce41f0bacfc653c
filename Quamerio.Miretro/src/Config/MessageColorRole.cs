namespace Quamerio.Miretro.Config;

/// <summary>
/// The kinds of message line that each have their own colour, one per MessageType.
/// </summary>
public enum MessageColorRole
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
