namespace Quamerio.Miretro.Networking.XplaneAdapter;

/// <summary>
/// The user aircraft's radios as the simulator last reported them: frequencies in Hz, volumes in
/// percent.
/// </summary>
public record RadioStackState(
    int Com1Frequency,
    int Com2Frequency,
    bool Com1RxEnabled,
    bool Com2RxEnabled,
    bool Com1TxEnabled,
    bool Com2TxEnabled,
    double Com1Volume,
    double Com2Volume,
    bool PttPressed,
    bool AvionicsPowerOn,
    bool OverrideRadioPower);
