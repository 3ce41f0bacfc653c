/*
 * ReceiveAsync, SendSimDataAsync and Execute calls from the console run on different threads and
 * share State, the planes set and the last client endpoint under one lock. Send goes to whichever
 * endpoint was heard last. After more than three seconds of silence the sim data stops, and the
 * next datagram counts as a new client and gets the plugin version again.
 */
using System.Collections;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Networking.XplaneAdapter.Dto;

namespace Simulator;

/// <summary>
/// Stands in for X-Plane and the client's plugin: listens for the client's link on UDP
/// 127.0.0.1, answers its heartbeats, sends the plugin version to each new client and its own
/// sim data every 200 ms while the client is heard, applies the settings the client sends
/// (COM frequencies, radios, transponder, planes) and writes each message it receives as a line.
/// </summary>
public sealed class SimulatorStandIn : IDisposable
{
    public const int DefaultPort = 53100;

    public const string Help =
        "com1 <MHz> | com2 <MHz> | ptt on|off | mode <0 standby, 1 on, 2 mode C, 3 alt> | squawk <code> | "
        + "pos <lat> <lon> <elevation m> | replay on|off | cmd <command> [parameters]";

    private static readonly TimeSpan ClientTimeout = TimeSpan.FromSeconds(3);

    private readonly UdpClient _udp;
    private readonly TextWriter _log;
    private readonly CancellationTokenSource _stop = new();
    private readonly HashSet<string> _planes = [];
    private readonly object _sync = new();
    private IPEndPoint? _client;
    private DateTime _lastHeard;
    private DateTime _identUntil;

    public SimulatorStandIn(int port, TextWriter log)
    {
        _udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        _log = log;
        Port = ((IPEndPoint)_udp.Client.LocalEndPoint!).Port;
        _ = ReceiveAsync();
        _ = SendSimDataAsync();
    }

    public int Port { get; }

    /// <summary>
    /// The aircraft and simulator as the plugin reports them: a Cessna 172 at Frankfurt.
    /// </summary>
    public SimDataDto State { get; } = new()
    {
        AvionicsPowerOn = true,
        SelectedTxRadio = 1,
        Com1RxEnabled = true,
        Com2RxEnabled = true,
        Com1Frequency = 122_800_000,
        Com2Frequency = 121_500_000,
        Com1AudioVolume = 1,
        Com2AudioVolume = 1,
        TransponderMode = 1,
        TransponderCode = 2000,
        Latitude = 50.0333,
        Longitude = 8.5706,
        Elevation = 111,
        PressureAltitude = 364,
        BarometerSeaLevel = 29.92,
        EngineCount = 1,
        OnGround = true,
        GearDown = true,
        XplaneVersionNumber = 120000,
        AircraftName = "Cessna 172 SP",
        AircraftIcaoCode = "C172"
    };

    /// <summary>
    /// Sent to each new client; the boot id is new on every start.
    /// </summary>
    public PluginVersionDto PluginVersion { get; } = new()
    {
        Version = "1.0.0",
        XplaneSdkVersion = 400,
        BootId = Guid.NewGuid().ToString("N"),
        PluginPath = AppContext.BaseDirectory,
        ReloadSupported = true
    };

    public void SendPluginVersion() => Send(PluginVersion);

    /// <summary>
    /// Carries out one console line and returns the answer to print.
    /// </summary>
    public string Execute(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
            return string.Empty;

        try
        {
            lock (_sync)
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "com1": State.Com1Frequency = Hz(words[1]); break;
                    case "com2": State.Com2Frequency = Hz(words[1]); break;
                    case "ptt": State.PttPressed = OnOff(words[1]); break;
                    case "mode": State.TransponderMode = int.Parse(words[1]); break;
                    case "squawk": State.TransponderCode = int.Parse(words[1]); break;
                    case "pos":
                        State.Latitude = Number(words[1]);
                        State.Longitude = Number(words[2]);
                        State.Elevation = Number(words[3]);
                        break;
                    case "replay": State.ReplayModeEnabled = OnOff(words[1]); break;
                    case "cmd": Send(new CommandSentDto { Command = words[1], Parameters = words[2..].ToList() }); break;
                    default: return Help;
                }
            }
        }
        catch (Exception ex) when (ex is IndexOutOfRangeException or FormatException or OverflowException)
        {
            return "? " + Help;
        }

        return "ok";
    }

    public void Dispose()
    {
        _stop.Cancel();
        _udp.Dispose();
    }

    private static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

    private static int Hz(string megahertz) => (int)Math.Round(Number(megahertz) * 1_000_000);

    private static bool OnOff(string text) => text switch
    {
        "on" => true,
        "off" => false,
        _ => throw new FormatException()
    };

    private async Task ReceiveAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                var result = await _udp.ReceiveAsync(_stop.Token);
                bool isNewClient;
                lock (_sync)
                {
                    isNewClient = !result.RemoteEndPoint.Equals(_client) || DateTime.UtcNow - _lastHeard > ClientTimeout;
                    _client = result.RemoteEndPoint;
                    _lastHeard = DateTime.UtcNow;
                }

                if (isNewClient)
                    SendPluginVersion();
                Apply(DtoEnvelopeSerializer.Deserialize(result.Buffer));
            }
            catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException)
            {
                return;
            }
            catch (Exception ex)
            {
                _log.WriteLine($"! {ex.Message}");
            }
        }
    }

    private void Apply(object? message)
    {
        lock (_sync)
        {
            switch (message)
            {
                case TransportHeartbeatDto:
                    Send(new TransportHeartbeatAckDto());
                    return;
                case TransportHeartbeatAckDto:
                    return;
                case SetComFrequencyDto m when m.Radio == 1: State.Com1Frequency = m.Frequency; break;
                case SetComFrequencyDto m when m.Radio == 2: State.Com2Frequency = m.Frequency; break;
                case SetRadioRxDto m when m.Radio == 1: State.Com1RxEnabled = m.Enabled; break;
                case SetRadioRxDto m when m.Radio == 2: State.Com2RxEnabled = m.Enabled; break;
                case SetRadioTxDto { Enabled: true } m: State.SelectedTxRadio = m.Radio; break;
                case SetTransponderModeDto m: State.TransponderMode = m.Mode; break;
                case SetTransponderCodeDto m: State.TransponderCode = m.Code; break;
                case TransponderIdentDto: _identUntil = DateTime.UtcNow.AddSeconds(18); break;
                case AddPlaneDto m:
                    if (_planes.Add(m.Callsign))
                        Send(new PlaneAddedDto { Callsign = m.Callsign });
                    break;
                case DeletePlaneDto m:
                    if (_planes.Remove(m.Callsign))
                        Send(new PlaneDeletedDto { Callsign = m.Callsign });
                    break;
                case DeleteAllPlanesDto:
                    foreach (var callsign in _planes)
                        Send(new PlaneDeletedDto { Callsign = callsign });
                    _planes.Clear();
                    break;
            }
        }

        _log.WriteLine("<- " + Describe(message));
    }

    private async Task SendSimDataAsync()
    {
        using var timer = new PeriodicTimer(TimeSpan.FromMilliseconds(200));
        try
        {
            while (await timer.WaitForNextTickAsync(_stop.Token))
            {
                lock (_sync)
                {
                    if (DateTime.UtcNow - _lastHeard > ClientTimeout)
                        continue;
                    State.IsTransponderIdenting = DateTime.UtcNow < _identUntil;
                    Send(State);
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private void Send(object message)
    {
        lock (_sync)
        {
            if (_client == null)
                return;
            var datagram = DtoEnvelopeSerializer.Serialize(message);
            try
            {
                _udp.Send(datagram, datagram.Length, _client);
            }
            catch (SocketException ex)
            {
                _log.WriteLine($"! {ex.Message}");
            }
        }
    }

    /// <summary>
    /// A message as one line: its class and each member, lists in brackets.
    /// </summary>
    private static string Describe(object? value) => value switch
    {
        null => "(unknown message)",
        string text => text,
        IEnumerable items => "[" + string.Join(", ", items.Cast<object?>().Select(Describe)) + "]",
        _ when value.GetType().Namespace == typeof(SimDataDto).Namespace =>
            $"{value.GetType().Name}({string.Join(" ", value.GetType().GetProperties().Select(p => $"{p.Name}={Describe(p.GetValue(value))}"))})",
        IFormattable formattable => formattable.ToString(null, CultureInfo.InvariantCulture),
        _ => value.ToString() ?? string.Empty
    };
}
