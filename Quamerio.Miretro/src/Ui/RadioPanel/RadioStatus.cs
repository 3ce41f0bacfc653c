namespace Quamerio.Miretro.Ui.RadioPanel;

/// <summary>
/// A TX or RX lamp: Off when the radio can't be used, Idle when it can, Active while in use.
/// </summary>
public enum RadioStatus
{
    Off,
    Idle,
    Active
}
