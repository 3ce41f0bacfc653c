/*
 * Immutable event record pairing a From string with a Configuration string.
 */
namespace Quamerio.Miretro.Events;

public record AircraftConfigurationInfoReceived(
    string From,
    string Configuration);
