namespace Quamerio.Network;

/// <summary>
/// What a packet carries; on the wire the name is written in capitals. "from" is the sending
/// station's callsign, "freqs" a comma-separated list of network frequencies (the kHz offset from
/// 100 MHz, 22800 = 122.800).
/// </summary>
public enum PacketType
{
    /// <summary>LOGIN:callsign:userId:token:machineId:mode:typeCode:selcal:realName; mode is P (pilot), O (observer) or T (tower view).</summary>
    Login,
    /// <summary>WELCOME:message, the login is accepted.</summary>
    Welcome,
    /// <summary>ERROR:message, a refused login (the server then closes) or a refused request.</summary>
    Error,
    /// <summary>KILL:reason, the server ends the session.</summary>
    Kill,
    /// <summary>SERVER:message</summary>
    Server,
    /// <summary>BROADCAST:from:message</summary>
    Broadcast,
    /// <summary>RADIO:from:freqs:message, text on the given frequencies.</summary>
    Radio,
    /// <summary>PM:from:to:message</summary>
    Pm,
    /// <summary>FREQ:from:freqs, the frequencies the sender listens on.</summary>
    Freq,
    /// <summary>POS:from:latitude:longitude:altitude:pitch:bank:heading:groundSpeed</summary>
    Pos,
    /// <summary>INFO:from:typeCode:airline, a pilot's aircraft.</summary>
    Info,
    /// <summary>CONFIG:from:to:json, aircraft configuration; to is a callsign or * for all.</summary>
    Config,
    /// <summary>ATC:from:frequency:latitude:longitude, a controller's position.</summary>
    Atc,
    /// <summary>DELATC:from, the controller has left.</summary>
    DelAtc,
    /// <summary>DELPILOT:from, the pilot has left.</summary>
    DelPilot,
    /// <summary>ATISREQ:from:station</summary>
    AtisReq,
    /// <summary>ATIS:from:lines, the lines joined with |.</summary>
    Atis,
    /// <summary>NAMEREQ:from:callsign</summary>
    NameReq,
    /// <summary>NAME:from:realName</summary>
    Name,
    /// <summary>SELCAL:from:freqs, a SELCAL call to the receiver.</summary>
    Selcal,
    /// <summary>QUIT, the client leaves.</summary>
    Quit
}
