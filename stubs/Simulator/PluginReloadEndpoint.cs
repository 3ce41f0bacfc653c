// Stands in for the hot-reload endpoint that the mireTro plugin serves inside X-Plane, which the
// installer's update mode talks to (mireTro.PluginReload.Net). It listens on 127.0.0.1; each TCP
// connection carries one JSON line each way. {"command":"query"} is answered with the loaded
// plugin's identity; {"command":"reload","boot_id":ID} for the running boot id unloads the plugin
// and loads it again from its folder (its .xpl must be there), which gives a new boot id. While
// unloaded, nothing is answered.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace Simulator;

public sealed class PluginReloadEndpoint : IAsyncDisposable
{
    private readonly TcpListener _listener;
    private readonly CancellationTokenSource _stop = new();
    private readonly string _pluginPath;
    private readonly string _version;
    private readonly Task _loop;
    private volatile string? _bootId;

    /// <summary>
    /// Port 0 takes a free port (see Port).
    /// </summary>
    public PluginReloadEndpoint(string pluginPath, string version, int port = 0)
    {
        _pluginPath = Path.GetFullPath(pluginPath);
        _version = version;
        Load();
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _loop = Task.Run(AcceptLoopAsync);
    }

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

    /// <summary>
    /// The running plugin's boot id; null while it is unloaded.
    /// </summary>
    public string? BootId => _bootId;

    /// <summary>
    /// How long the plugin stays unloaded during a reload.
    /// </summary>
    public TimeSpan ReloadTime { get; set; } = TimeSpan.FromSeconds(1);

    private void Load()
    {
        var binary = Directory.Exists(_pluginPath)
            ? Directory.EnumerateFiles(_pluginPath, "*.xpl", SearchOption.AllDirectories).FirstOrDefault()
            : null;
        if (binary is null)
        {
            Console.WriteLine($"plugin: no .xpl in {_pluginPath}, not loaded");
            return;
        }

        var hash = Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(binary)))[..12];
        _bootId = Guid.NewGuid().ToString("N");
        Console.WriteLine($"plugin: loaded {binary} (sha256 {hash}...), boot id {_bootId}");
    }

    private async Task AcceptLoopAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            try
            {
                var client = await _listener.AcceptTcpClientAsync(_stop.Token);
                _ = Task.Run(() => AnswerAsync(client));
            }
            catch (Exception) when (_stop.IsCancellationRequested)
            {
                return;
            }
        }
    }

    private async Task AnswerAsync(TcpClient client)
    {
        using var connection = client;
        var stream = client.GetStream();
        using var reader = new StreamReader(stream, Encoding.UTF8);
        var request = JsonNode.Parse(await reader.ReadLineAsync(_stop.Token) ?? "{}");
        var bootId = _bootId;
        if (bootId is null)
            return;

        JsonObject answer;
        switch (request?["command"]?.ToString())
        {
            case "query":
                answer = new JsonObject
                {
                    ["version"] = _version, ["xplane_sdk_version"] = 411, ["reload_supported"] = true,
                    ["reload_unavailable_reason"] = null, ["boot_id"] = bootId, ["plugin_path"] = _pluginPath,
                };
                break;
            case "reload" when request["boot_id"]?.ToString() == bootId:
                answer = new JsonObject { ["accepted"] = true, ["message"] = "Reloading." };
                Console.WriteLine("plugin: reload requested, unloading");
                _bootId = null;
                _ = Task.Delay(ReloadTime, _stop.Token).ContinueWith(_ => Load(), TaskContinuationOptions.OnlyOnRanToCompletion);
                break;
            case "reload":
                answer = new JsonObject { ["accepted"] = false, ["message"] = "The boot id is not the running plugin's." };
                break;
            default:
                answer = new JsonObject { ["error"] = "unknown command" };
                break;
        }
        await stream.WriteAsync(Encoding.UTF8.GetBytes(answer.ToJsonString() + "\n"), _stop.Token);
    }

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        _listener.Stop();
        await _loop;
    }
}
