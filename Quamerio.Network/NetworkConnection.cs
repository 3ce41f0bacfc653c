using System.Net.Sockets;
using System.Text;

namespace Quamerio.Network;

/// <summary>
/// A TCP connection that carries packets, one line each. Received packets are raised on the
/// reading thread, in order; lines that don't parse are skipped. Closed is raised once, when the
/// other end closes or the connection is disposed.
/// </summary>
public sealed class NetworkConnection : IDisposable
{
    private readonly TcpClient _client;
    private readonly StreamWriter _writer;
    private int _closed;

    public NetworkConnection(TcpClient client)
    {
        _client = client;
        _writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { NewLine = "\n", AutoFlush = true };
    }

    public event Action<Packet>? PacketReceived;

    public event Action? Closed;

    /// <summary>
    /// Connects to "host:port".
    /// </summary>
    public static async Task<NetworkConnection> ConnectAsync(string address, CancellationToken cancellationToken = default)
    {
        var separator = address.LastIndexOf(':');
        var client = new TcpClient();
        try
        {
            await client.ConnectAsync(address[..separator], int.Parse(address[(separator + 1)..]), cancellationToken);
        }
        catch
        {
            client.Dispose();
            throw;
        }
        return new NetworkConnection(client);
    }

    /// <summary>
    /// Starts reading on a background task; subscribe to the events first.
    /// </summary>
    public void Start() => _ = Task.Run(ReadAsync);

    /// <summary>
    /// Sends a packet; false when the connection is gone.
    /// </summary>
    public bool Send(Packet packet)
    {
        try
        {
            lock (_writer)
                _writer.WriteLine(packet.ToString());
            return true;
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or InvalidOperationException)
        {
            Dispose();
            return false;
        }
    }

    private async Task ReadAsync()
    {
        try
        {
            using var reader = new StreamReader(_client.GetStream(), Encoding.UTF8);
            while (await reader.ReadLineAsync() is { } line)
            {
                if (Packet.Parse(line) is { } packet)
                    PacketReceived?.Invoke(packet);
            }
        }
        catch (Exception ex) when (ex is IOException or ObjectDisposedException or InvalidOperationException)
        {
            // The connection was reset or disposed.
        }
        Dispose();
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _closed, 1) != 0)
            return;
        _client.Dispose();
        Closed?.Invoke();
    }
}
