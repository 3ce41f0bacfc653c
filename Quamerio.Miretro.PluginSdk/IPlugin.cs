namespace Quamerio.Miretro.PluginSdk;

/// <summary>
/// The class a plugin assembly exports; the client creates it and hands it the broker.
/// </summary>
public interface IPlugin
{
    void Initialize(IBroker broker);
}
