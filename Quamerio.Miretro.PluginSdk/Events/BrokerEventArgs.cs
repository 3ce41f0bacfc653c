/*
 * Defines the payloads the broker hands to plugin event handlers for messages, network connection,
 * weather, SELCAL alerts and controller and aircraft traffic. Each class takes its values through
 * a primary constructor and exposes them as get-only properties that are assigned once, so
 * handlers read exactly what the raiser passed. Controllers and aircraft have separate added,
 * changed and deleted payloads. The deleted payloads carry only the callsign that links them to
 * the earlier added event.
 */
namespace Quamerio.Miretro.PluginSdk.Events;

// The arguments of the broker's events; frequencies are in Hz.

public class RadioMessageReceivedEventArgs(int[] frequencies, string from, string message) : EventArgs
{
    /// <summary>
    /// The array is stored by reference, not copied, so later changes the raiser makes to it are
    /// visible to handlers.
    /// </summary>
    public int[] Frequencies { get; } = frequencies;
    public string From { get; } = from;
    public string Message { get; } = message;
}

public class PrivateMessageReceivedEventArgs(string from, string message) : EventArgs
{
    public string From { get; } = from;
    public string Message { get; } = message;
}

public class ServerMessageReceivedEventArgs(string message) : EventArgs
{
    public string Message { get; } = message;
}

public class BroadcastMessageReceivedEventArgs(string from, string message) : EventArgs
{
    public string From { get; } = from;
    public string Message { get; } = message;
}

public class RadioMessageSentEventArgs(string message) : EventArgs
{
    public string Message { get; } = message;
}

public class PrivateMessageSentEventArgs(string to, string message) : EventArgs
{
    public string To { get; } = to;
    public string Message { get; } = message;
}

/// <summary>
/// IsObserver lets a handler tell an observer session apart from one with a type code and SELCAL.
/// </summary>
public class NetworkConnectedEventArgs(string userId, string callsign, string typeCode, string selcal, bool isObserver) : EventArgs
{
    public string UserId { get; } = userId;
    public string Callsign { get; } = callsign;
    public string TypeCode { get; } = typeCode;
    public string Selcal { get; } = selcal;
    public bool IsObserver { get; } = isObserver;
}

public class MetarReceivedEventArgs(string metar) : EventArgs
{
    public string Metar { get; } = metar;
}

/// <summary>
/// Lines is kept as the list that was passed, so its contents are only as fixed as the caller's
/// list.
/// </summary>
public class AtisReceivedEventArgs(string from, IReadOnlyList<string> lines) : EventArgs
{
    public string From { get; } = from;
    public IReadOnlyList<string> Lines { get; } = lines;
}

/// <summary>
/// Frequencies follows the same by-reference rule as RadioMessageReceivedEventArgs.Frequencies.
/// </summary>
public class SelcalAlertReceivedEventArgs(int[] frequencies, string from) : EventArgs
{
    public int[] Frequencies { get; } = frequencies;
    public string From { get; } = from;
}

/// <summary>
/// FrequencyHz is an int, which fits COM frequencies such as 122,800,000 Hz.
/// </summary>
public class ControllerAddedEventArgs(string callsign, int frequencyHz, double latitude, double longitude) : EventArgs
{
    public string Callsign { get; } = callsign;
    public int FrequencyHz { get; } = frequencyHz;
    public double Latitude { get; } = latitude;
    public double Longitude { get; } = longitude;
}

public class ControllerDeletedEventArgs(string callsign) : EventArgs
{
    public string Callsign { get; } = callsign;
}

/// <summary>
/// Frequency and location changes are separate events, so each carries only the callsign and the
/// changed values.
/// </summary>
public class ControllerFrequencyChangedEventArgs(string callsign, int frequencyHz) : EventArgs
{
    public string Callsign { get; } = callsign;
    public int FrequencyHz { get; } = frequencyHz;
}

public class ControllerLocationChangedEventArgs(string callsign, double latitude, double longitude) : EventArgs
{
    public string Callsign { get; } = callsign;
    public double Latitude { get; } = latitude;
    public double Longitude { get; } = longitude;
}

/// <summary>
/// This carries the same motion fields as AircraftUpdatedEventArgs plus TypeCode, which only the
/// added event provides.
/// </summary>
public class AircraftAddedEventArgs(string callsign, string typeCode, double latitude, double longitude, double trueAltitude, double pressureAltitude, double pitch, double bank, double heading, double groundSpeed) : EventArgs
{
    public string Callsign { get; } = callsign;
    public string TypeCode { get; } = typeCode;
    public double Latitude { get; } = latitude;
    public double Longitude { get; } = longitude;
    public double TrueAltitude { get; } = trueAltitude;
    public double PressureAltitude { get; } = pressureAltitude;
    public double Pitch { get; } = pitch;
    public double Bank { get; } = bank;
    public double Heading { get; } = heading;
    public double GroundSpeed { get; } = groundSpeed;
}

/// <summary>
/// There is no TypeCode here, so a handler that needs the type must remember it from the
/// AircraftAdded event for the same callsign.
/// </summary>
public class AircraftUpdatedEventArgs(string callsign, double latitude, double longitude, double trueAltitude, double pressureAltitude, double pitch, double bank, double heading, double groundSpeed) : EventArgs
{
    public string Callsign { get; } = callsign;
    public double Latitude { get; } = latitude;
    public double Longitude { get; } = longitude;
    public double TrueAltitude { get; } = trueAltitude;
    public double PressureAltitude { get; } = pressureAltitude;
    public double Pitch { get; } = pitch;
    public double Bank { get; } = bank;
    public double Heading { get; } = heading;
    public double GroundSpeed { get; } = groundSpeed;
}

/// <summary>
/// Only the callsign is given, as the key to drop whatever was stored for that aircraft.
/// </summary>
public class AircraftDeletedEventArgs(string callsign) : EventArgs
{
    public string Callsign { get; } = callsign;
}
