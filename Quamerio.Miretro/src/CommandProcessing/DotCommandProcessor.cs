/*
 * Runs dot commands by splitting the line into a command word and arguments and checking the
 * network connection or simulator where a command needs one. It then either publishes an EventBus
 * event or calls the network manager, the METAR repository or the simulator adapter. Failures
 * surface as ApplicationException messages. Commands coming from the simulator arrive through the
 * CommandSent subscription made in the constructor, are re-fed into Process, and have their errors
 * posted as notifications. Dispose ends that subscription.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Quamerio.Miretro.Events;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking;
using Quamerio.Miretro.Networking.XplaneAdapter;
using Quamerio.Miretro.Networking.XplaneAdapter.Types;
using Quamerio.Miretro.Ui.MessagesArea;
using Quamerio.Miretro.Utils;
using Quamerio.Miretro.Weather;

namespace Quamerio.Miretro.CommandProcessing;

/// <summary>
/// The commands typed after a dot in the messages tab, or in the simulator (whose errors are
/// posted as error lines): .msg/.chat CALLSIGN [TEXT], .atis STATION, .metar/.wx STATION,
/// .com1/.com2 FREQUENCY, .x/.xpdr/.squawk CODE, .clear, .close [CALLSIGN], .closeall, .towerview.
/// </summary>
public partial class DotCommandProcessor : IDotCommandProcessor, IDisposable
{
    /// <summary>
    /// .clear falls back to this tab when it runs without a context, as simulator commands always
    /// do.
    /// </summary>
    private const string MessagesTab = "Messages";

    private readonly INetworkManager _networkManager;
    private readonly IMetarRepository _metarRepository;
    private readonly IXplaneAdapter _xplaneAdapter;
    private readonly IDisposable _commandSentSubscription;

    public DotCommandProcessor(INetworkManager networkManager, IMetarRepository metarRepository, IXplaneAdapter xplaneAdapter)
    {
        _networkManager = networkManager;
        _metarRepository = metarRepository;
        _xplaneAdapter = xplaneAdapter;
        _commandSentSubscription = EventBus.Instance.Subscribe<CommandSent>(OnCommandSent);
    }

    public async Task Process(string commandLine, string? context)
    {
        var (command, args) = commandLine.Trim().SplitCommand();
        // The command word is matched case-insensitively, while arguments keep their case except
        // where they are upper-cased below.
        switch (command.ToLowerInvariant())
        {
            case ".msg" or ".chat":
                RequireConnection();
                if (_networkManager.IsTowerViewMode)
                    throw new ApplicationException("Cannot send private messages in Tower View mode.");
                // The callsign is upper-cased. Any further arguments are joined with single spaces
                // and sent as the message, and a callsign alone opens a chat session instead.
                var to = Argument(args, 0, "CALLSIGN").ToUpperInvariant();
                if (args.Count > 1)
                    EventBus.Instance.Publish(new PrivateMessageSent(to, string.Join(' ', args.Skip(1))));
                else
                    EventBus.Instance.Publish(new StartChatSession(to));
                break;
            case ".atis":
                RequireConnection();
                _networkManager.RequestAtis(Argument(args, 0, "STATION").ToUpperInvariant());
                break;
            case ".metar" or ".wx":
                // Unlike .atis, .metar has no connection check; the repository alone decides the
                // result.
                var metar = await _metarRepository.RequestMetar(Argument(args, 0, "STATION").ToUpperInvariant());
                EventBus.Instance.Notify(metar, MessageType.Info, true);
                break;
            case ".com1" or ".com2":
                RequireSimulator();
                // ".COM2" and ".com2" both end in '2', so both select Com2.
                var radio = command.EndsWith('1') ? RadioStack.Com1 : RadioStack.Com2;
                EventBus.Instance.Publish(new TuneRadioFrequency(radio, ParseFrequency(Argument(args, 0, "FREQUENCY"))));
                break;
            case ".x" or ".xpdr" or ".squawk":
                RequireSimulator();
                var code = Argument(args, 0, "CODE");
                // Only four digits from 0 to 7 pass: "7700" does, "7800" and "770" don't.
                if (!SquawkPattern().IsMatch(code))
                    throw new ApplicationException($"Invalid transponder code: {code} (four digits 0-7).");
                // The code is passed as an integer, so "0012" becomes 12 and leading zeros are not
                // kept.
                _xplaneAdapter.SetTransponderCode(int.Parse(code, CultureInfo.InvariantCulture));
                break;
            case ".clear":
                EventBus.Instance.Publish(new ClearMessagesTab(context ?? MessagesTab, true));
                break;
            case ".close":
                // An explicit callsign wins over the context. In a chat tab for ABC, a bare
                // ".close" closes ABC, and with neither a callsign nor a context it fails with the
                // usage message.
                var chat = args.FirstOrDefault()?.ToUpperInvariant() ?? context
                    ?? throw new ApplicationException("Usage: .close CALLSIGN");
                EventBus.Instance.Publish(new CloseChatSession(chat, true));
                break;
            case ".closeall":
                EventBus.Instance.Publish(new CloseAllChatSessions(true));
                break;
            case ".towerview":
                // Tower view only requires being disconnected; it doesn't check the simulator.
                if (_networkManager.IsConnected)
                    throw new ApplicationException("Already connected to the network.");
                await _networkManager.ConnectTowerView();
                break;
            default:
                throw new ApplicationException($"Unknown command: {command}");
        }
    }

    /// <summary>
    /// This is async void, so any exception must be caught here, or it would escape to the
    /// synchronization context.
    /// </summary>
    private async void OnCommandSent(CommandSent e)
    {
        try
        {
            // "com1" from the simulator becomes ".com1", and its parameters are space-joined and
            // split again by Process. Context is null, so .close needs an explicit callsign.
            var command = e.Command.StartsWith('.') ? e.Command : "." + e.Command;
            await Process(string.Join(' ', [command, .. e.Parameters]), null);
        }
        catch (Exception ex)
        {
            EventBus.Instance.Notify(ex.Message, MessageType.Error, true);
        }
    }

    private void RequireConnection()
    {
        if (!_networkManager.IsConnected)
            throw new ApplicationException("Not connected to the network.");
    }

    private void RequireSimulator()
    {
        if (!_xplaneAdapter.IsXplaneConnected)
            throw new ApplicationException("Not connected to the simulator.");
    }

    private static string Argument(List<string> args, int index, string name) =>
        index < args.Count ? args[index] : throw new ApplicationException($"Missing argument: {name}");

    /// <summary>
    /// A COM frequency in MHz (118.000-136.975) to Hz.
    /// </summary>
    private static int ParseFrequency(string text)
    {
        // AllowDecimalPoint alone rejects signs, group separators and exponents, and both range
        // ends are inclusive: "136.975" passes, "137" fails.
        if (!decimal.TryParse(text, NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var mhz) || mhz < 118m || mhz > 136.975m)
            throw new ApplicationException($"Invalid frequency: {text} (118.000-136.975).");
        // Decimal arithmetic is exact, so 122.8 gives 122,800,000. The cast truncates anything
        // finer than 1 Hz, so 118.0000001 gives 118,000,000.
        return (int)(mhz * 1_000_000m);
    }

    [GeneratedRegex("^[0-7]{4}$")]
    private static partial Regex SquawkPattern();

    public void Dispose() => _commandSentSubscription.Dispose();
}
