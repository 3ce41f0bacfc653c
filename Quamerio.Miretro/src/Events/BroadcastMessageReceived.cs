/*
 * Immutable event record pairing a From string with a Message string, compared by value.
 */
namespace Quamerio.Miretro.Events;

public record BroadcastMessageReceived(
    string From,
    string Message);
