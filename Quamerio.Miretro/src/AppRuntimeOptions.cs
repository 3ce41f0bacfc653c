/*
 * Holds a single static, process-wide flag that any code can set or read.
 */
namespace Quamerio.Miretro;

internal static class AppRuntimeOptions
{
    public static bool UseDownstairsGeekServers { get; set; }
}
