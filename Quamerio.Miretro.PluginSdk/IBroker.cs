using Quamerio.Miretro.PluginSdk.Events;
using Quamerio.Miretro.PluginSdk.Models;

namespace Quamerio.Miretro.PluginSdk;

/// <summary>
/// What the client offers a plugin: its events and the operations it can ask the client for.
/// Events are raised on the UI thread. Frequencies are in Hz.
/// </summary>
public interface IBroker
{
    event EventHandler<RadioMessageReceivedEventArgs> RadioMessageReceived;
    event EventHandler<PrivateMessageReceivedEventArgs> PrivateMessageReceived;
    event EventHandler<ServerMessageReceivedEventArgs> ServerMessageReceived;
    event EventHandler<BroadcastMessageReceivedEventArgs> BroadcastMessageReceived;
    event EventHandler<NetworkConnectedEventArgs> NetworkConnected;
    event EventHandler NetworkDisconnected;
    event EventHandler<MetarReceivedEventArgs> MetarReceived;
    event EventHandler<AtisReceivedEventArgs> AtisReceived;
    event EventHandler<RadioMessageSentEventArgs> RadioMessageSent;
    event EventHandler<PrivateMessageSentEventArgs> PrivateMessageSent;
    event EventHandler SessionEnded;
    event EventHandler<ControllerAddedEventArgs> ControllerAdded;
    event EventHandler<ControllerDeletedEventArgs> ControllerDeleted;
    event EventHandler<ControllerFrequencyChangedEventArgs> ControllerFrequencyChanged;
    event EventHandler<ControllerLocationChangedEventArgs> ControllerLocationChanged;
    event EventHandler<SelcalAlertReceivedEventArgs> SelcalAlertReceived;
    event EventHandler<AircraftAddedEventArgs> AircraftAdded;
    event EventHandler<AircraftUpdatedEventArgs> AircraftUpdated;
    event EventHandler<AircraftDeletedEventArgs> AircraftDeleted;

    /// <summary>The version of this API assembly.</summary>
    Version ApiVersion { get; }

    bool IsConnected { get; }

    /// <summary>The connected callsign, or null while disconnected.</summary>
    string? Callsign { get; }

    IReadOnlyList<ControllerInfo> GetControllers();

    /// <exception cref="Exceptions.SimNotReadyException">The simulator isn't connected yet.</exception>
    /// <exception cref="Exceptions.AlreadyConnectedException">Already connected to the network.</exception>
    void RequestConnect(string callsign, string typeCode, string selcalCode);

    /// <inheritdoc cref="RequestConnect"/>
    void RequestConnectAsObserver(string callsign);

    /// <inheritdoc cref="RequestConnect"/>
    void RequestConnectAsTowerView();

    void RequestDisconnect();

    /// <exception cref="Exceptions.NotConnectedException">Not connected to the network.</exception>
    void RequestMetar(string station);

    /// <inheritdoc cref="RequestMetar"/>
    void RequestAtis(string callsign);

    /// <inheritdoc cref="RequestMetar"/>
    void SendPrivateMessage(string to, string message);

    /// <inheritdoc cref="RequestMetar"/>
    void SendRadioMessage(string message);

    /// <summary>Shows a message in the client's messages tab.</summary>
    void PostDebugMessage(string message);

    /// <exception cref="Exceptions.SimNotReadyException">The simulator isn't connected yet.</exception>
    void SetModeC(bool modeC);

    /// <inheritdoc cref="SetModeC"/>
    void SquawkIdent();

    /// <inheritdoc cref="RequestMetar"/>
    void SetPtt(bool pressed);
}
