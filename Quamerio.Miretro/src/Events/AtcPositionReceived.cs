/*
 * Immutable event record with a From string, an integer Frequency and Lat/Lon doubles.
 */
namespace Quamerio.Miretro.Events;

public record AtcPositionReceived(
    string From,
    int Frequency,
    double Lat,
    double Lon);
