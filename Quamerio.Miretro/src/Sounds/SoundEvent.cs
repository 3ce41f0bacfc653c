/*
 * The sounds that ISoundManager.Play can be asked to play.
 */
namespace Quamerio.Miretro.Sounds;

public enum SoundEvent
{
    Alert,
    Broadcast,
    DirectRadioMessage,
    Error,
    NewMessage,
    PrivateMessage,
    RadioMessage,
    Selcal
}
