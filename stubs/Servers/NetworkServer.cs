// Stand-in for the network (FSD-style) server: a TCP listener on 127.0.0.1 speaking the client's
// line protocol (Quamerio.Network). It accepts a login only with a token the sign-in stand-in issued
// to that user, relays positions, aircraft configurations, private messages and radio text (to the
// clients listening on one of its frequencies), and hosts the controllers and pilots listed in
// data/network.json, answering ATIS and real-name requests from it. Console lines (Command) make a
// listed station send a radio or private message or a SELCAL, the server send a broadcast, or end
// a client's session.
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Quamerio.Network;

namespace Servers;

public sealed class NetworkServer : BackgroundService
{
    public sealed record Controller(string Callsign, string Name, int Frequency, double Latitude, double Longitude, string[] Atis);

    public sealed record Pilot(string Callsign, string Name, string TypeCode, string Airline, double Latitude, double Longitude,
        double Altitude, double Pitch, double Bank, double Heading, double GroundSpeed);

    private sealed record Traffic(Controller[] Controllers, Pilot[] Pilots);

    private sealed class Session(NetworkConnection connection)
    {
        public NetworkConnection Connection { get; } = connection;
        public string Callsign { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public Packet? Info { get; set; }
        public Packet? Position { get; set; }
        public int[] Listening { get; set; } = [];
    }

    public const string Usage = "radio STATION TEXT | pm STATION CALLSIGN TEXT | selcal STATION CALLSIGN | broadcast TEXT | kill CALLSIGN REASON";

    private readonly TcpListener _listener;
    private readonly SignIn _signIn;
    private readonly Traffic _traffic;
    private readonly ConcurrentDictionary<string, Session> _sessions = new();

    public NetworkServer(int port, SignIn signIn, string dataFile)
    {
        _signIn = signIn;
        _traffic = JsonSerializer.Deserialize<Traffic>(File.ReadAllText(dataFile), JsonSerializerOptions.Web)!;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(stoppingToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }

            var session = new Session(new NetworkConnection(client));
            session.Connection.PacketReceived += packet => Handle(session, packet);
            session.Connection.Closed += () => Leave(session);
            session.Connection.Start();
        }
    }

    private void Handle(Session session, Packet packet)
    {
        if (packet.Type == PacketType.Login)
        {
            Login(session, packet);
            return;
        }
        if (session.Callsign.Length == 0)
            return;

        var from = session.Callsign;
        switch (packet.Type)
        {
            case PacketType.Pos:
                session.Position = new Packet(PacketType.Pos, [from, .. packet.Fields[1..]]);
                SendToOthers(session, session.Position);
                break;
            case PacketType.Freq:
                session.Listening = packet.Frequencies(1);
                break;
            case PacketType.Radio:
                Console.WriteLine($"RADIO {from} on {packet[1]}: {packet[2]}");
                Radio(from, packet.Frequencies(1), packet[2], session);
                break;
            case PacketType.Pm:
                var to = packet[1].ToUpperInvariant();
                if (_sessions.TryGetValue(to, out var receiver))
                    Send(receiver, PacketType.Pm, from, to, packet[2]);
                else if (Station(to) is not null)
                    Console.WriteLine($"PM {from} -> {to}: {packet[2]}");
                else
                    Send(session, PacketType.Error, $"No station {to} is connected");
                break;
            case PacketType.Config:
                var config = new Packet(PacketType.Config, from, packet[1], packet[2]);
                if (packet[1] == "*")
                    SendToOthers(session, config);
                else if (_sessions.TryGetValue(packet[1].ToUpperInvariant(), out var target))
                    target.Connection.Send(config);
                break;
            case PacketType.AtisReq:
                var controller = _traffic.Controllers.FirstOrDefault(c => c.Callsign.Equals(packet[1], StringComparison.OrdinalIgnoreCase));
                if (controller is null)
                    Send(session, PacketType.Error, $"No ATIS for {packet[1]}");
                else
                    Send(session, PacketType.Atis, controller.Callsign, string.Join('|', controller.Atis));
                break;
            case PacketType.NameReq:
                var callsign = packet[1].ToUpperInvariant();
                var name = Station(callsign) ?? (_sessions.TryGetValue(callsign, out var named) ? named.Name : null);
                if (name is null)
                    Send(session, PacketType.Error, $"No station {callsign} is connected");
                else
                    Send(session, PacketType.Name, callsign, name);
                break;
            case PacketType.Quit:
                session.Connection.Dispose();
                break;
        }
    }

    private void Login(Session session, Packet packet)
    {
        var callsign = packet[0].ToUpperInvariant();
        var error = _signIn.Validate(packet[2]) != packet[1] ? "Invalid user id or token"
            : Station(callsign) is not null || _sessions.ContainsKey(callsign) ? $"Callsign {callsign} is in use"
            : null;
        Console.WriteLine($"LOGIN {callsign} user {packet[1]} machine {packet[3]} mode {packet[4]}: {error ?? "accepted"}");
        if (error is not null || !_sessions.TryAdd(callsign, session))
        {
            Send(session, PacketType.Error, error ?? $"Callsign {callsign} is in use");
            session.Connection.Dispose();
            return;
        }

        session.Callsign = callsign;
        session.Name = packet[7];
        Send(session, PacketType.Welcome, $"Welcome to the network stand-in, {packet[7]}");
        foreach (var c in _traffic.Controllers)
            Send(session, PacketType.Atc, c.Callsign, c.Frequency.ToString(), Packet.Format(c.Latitude), Packet.Format(c.Longitude));
        foreach (var p in _traffic.Pilots)
        {
            Send(session, PacketType.Info, p.Callsign, p.TypeCode, p.Airline);
            Send(session, PacketType.Pos, p.Callsign, Packet.Format(p.Latitude), Packet.Format(p.Longitude), Packet.Format(p.Altitude),
                Packet.Format(p.Pitch), Packet.Format(p.Bank), Packet.Format(p.Heading), Packet.Format(p.GroundSpeed));
        }
        foreach (var other in _sessions.Values.Where(s => s != session))
        {
            if (other.Info is not null) session.Connection.Send(other.Info);
            if (other.Position is not null) session.Connection.Send(other.Position);
        }

        // Only pilots (mode P) are traffic for the others.
        if (packet[4] == "P")
        {
            session.Info = new Packet(PacketType.Info, callsign, packet[5], string.Empty);
            SendToOthers(session, session.Info);
        }
    }

    private void Leave(Session session)
    {
        if (session.Callsign.Length == 0 || !_sessions.TryRemove(new(session.Callsign, session)))
            return;
        Console.WriteLine($"LEFT {session.Callsign}");
        if (session.Info is not null)
            SendToOthers(session, new Packet(PacketType.DelPilot, session.Callsign));
    }

    /// <summary>
    /// Each listener hears the text on the frequencies it listens on.
    /// </summary>
    private void Radio(string from, int[] frequencies, string text, Session? sender = null)
    {
        foreach (var session in _sessions.Values.Where(s => s != sender))
        {
            var heard = session.Listening.Intersect(frequencies).ToArray();
            if (heard.Length > 0)
                Send(session, PacketType.Radio, from, Packet.Format(heard), text);
        }
    }

    /// <summary>
    /// Runs one console line and tells what it did.
    /// </summary>
    public string Command(string line)
    {
        var words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var verb = words.ElementAtOrDefault(0)?.ToLowerInvariant();
        var station = words.ElementAtOrDefault(1)?.ToUpperInvariant() ?? string.Empty;
        var rest = words.ElementAtOrDefault(2) ?? string.Empty;
        var controller = _traffic.Controllers.FirstOrDefault(c => c.Callsign == station);
        switch (verb)
        {
            case "radio" when controller is not null && rest.Length > 0:
                Radio(station, [controller.Frequency], rest);
                return $"{station} said on {controller.Frequency}: {rest}";
            case "pm" when Station(station) is not null && rest.Split(' ', 2) is [var to, var text]:
                return _sessions.TryGetValue(to.ToUpperInvariant(), out var receiver) && Send(receiver, PacketType.Pm, station, receiver.Callsign, text)
                    ? $"{station} -> {receiver.Callsign}: {text}" : $"{to} is not connected";
            case "selcal" when controller is not null && rest.Length > 0:
                return _sessions.TryGetValue(rest.ToUpperInvariant(), out var called) && Send(called, PacketType.Selcal, station, controller.Frequency.ToString())
                    ? $"{station} called {called.Callsign}" : $"{rest} is not connected";
            case "broadcast" when words.Length > 1:
                var message = line.Trim()[verb.Length..].Trim();
                foreach (var session in _sessions.Values)
                    Send(session, PacketType.Broadcast, "SERVER", message);
                return $"broadcast to {_sessions.Count} clients: {message}";
            case "kill" when _sessions.TryGetValue(station, out var killed):
                Send(killed, PacketType.Kill, rest.Length > 0 ? rest : "Disconnected by the server");
                killed.Connection.Dispose();
                return $"killed {station}";
            default:
                return $"unknown station, client or command; commands: {Usage}";
        }
    }

    private string? Station(string callsign) =>
        _traffic.Controllers.FirstOrDefault(c => c.Callsign == callsign)?.Name ?? _traffic.Pilots.FirstOrDefault(p => p.Callsign == callsign)?.Name;

    private void SendToOthers(Session sender, Packet packet)
    {
        foreach (var session in _sessions.Values.Where(s => s != sender))
            session.Connection.Send(packet);
    }

    private static bool Send(Session session, PacketType type, params string[] fields) => session.Connection.Send(new Packet(type, fields));

    public override void Dispose()
    {
        base.Dispose();
        _listener.Stop();
        foreach (var session in _sessions.Values)
            session.Connection.Dispose();
    }
}
