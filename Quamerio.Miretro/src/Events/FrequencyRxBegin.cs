namespace Quamerio.Miretro.Events;

/// <summary>
/// Voice reception began on a tuned frequency (Hz).
/// </summary>
public record FrequencyRxBegin(
    uint Frequency);
