using Quamerio.Miretro.Networking.XplaneAdapter.Types;

namespace Quamerio.Miretro.Events;

/// <summary>
/// Tunes COM1 or COM2 in the simulator; Frequency in Hz.
/// </summary>
public record TuneRadioFrequency(
    RadioStack Radio,
    int Frequency);
