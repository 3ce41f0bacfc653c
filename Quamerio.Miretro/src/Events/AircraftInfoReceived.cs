/*
 * Immutable event record holding From, TypeCode and Airline strings, compared by value.
 */
namespace Quamerio.Miretro.Events;

public record AircraftInfoReceived(
    string From,
    string TypeCode,
    string Airline);
