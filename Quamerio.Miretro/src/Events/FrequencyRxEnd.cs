namespace Quamerio.Miretro.Events;

/// <summary>
/// Voice reception ended on a tuned frequency (Hz).
/// </summary>
public record FrequencyRxEnd(
    uint Frequency);
