namespace Quamerio.Miretro.Networking;

public interface INetworkManager
{
    /// <summary>
    /// The callsign of the current or last session; empty before the first.
    /// </summary>
    string Callsign { get; }

    bool IsConnected { get; }

    bool IsTowerViewMode { get; }

    /// <summary>
    /// Signs in and logs in; a failure is reported as an error line and the state goes back to
    /// Disconnected. Does nothing while a session is up or starting.
    /// </summary>
    Task Connect(string callsign, string typeCode, string? selcal, bool observer);

    /// <summary>
    /// Logs in to watch the traffic only: no position, no voice, no private messages.
    /// </summary>
    Task ConnectTowerView();

    void Disconnect();

    void RequestAtis(string callsign);
}
