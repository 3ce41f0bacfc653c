namespace Quamerio.Miretro.PluginSdk.Models;

/// <summary>A controller on the network; the frequency is in Hz.</summary>
public sealed record ControllerInfo(string Callsign, int FrequencyHz, double Latitude, double Longitude);
