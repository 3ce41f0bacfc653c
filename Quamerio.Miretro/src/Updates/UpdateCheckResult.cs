/*
 * Pairs an update status with the channel info it came from, if any.
 */
namespace Quamerio.Miretro.Updates;

public record UpdateCheckResult(
    UpdateStatus Status,
    ChannelVersionInfo? ChannelInfo)
{
    public UpdateStatus Status { get; } = Status;
    public ChannelVersionInfo? ChannelInfo { get; } = ChannelInfo;
}
