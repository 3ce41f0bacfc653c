/*
 * Immutable record whose optional constructor parameters carry every default, so callers pass only
 * the values they want to change.
 */
namespace MIROLOR.Sdk.Net.Domain.Audio;

/// <summary>
/// Settings for the input-side Auto Gain Control processor.
/// </summary>
public sealed record AutoGainControlSettings(
    bool Enabled = true,
    double TargetDbFs = -23.0,
    double MaxBoostDb = 18.0,
    double MaxCutDb = 12.0,
    double AttackMs = 15.0,
    double ReleaseMs = 400.0,
    double NoiseFloorDb = -55.0,
    double GateOpenDb = -45.0,
    double GateCloseDb = -50.0,
    double LimiterCeiling = 0.98)
{
    /// <summary>
    /// Shared instance built purely from the parameter defaults; callers derive variants with a
    /// with-expression.
    /// </summary>
    public static AutoGainControlSettings Default { get; } = new AutoGainControlSettings();
}
