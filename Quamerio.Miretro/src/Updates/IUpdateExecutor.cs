using Quamerio.Miretro.Networking.XplaneAdapter.Types;

namespace Quamerio.Miretro.Updates;

public interface IUpdateExecutor
{
    /// <summary>
    /// A null pluginReload means no hot reload is tried, so X-Plane must be closed for the plugin
    /// update.
    /// </summary>
    Task DownloadAndLaunchAsync(ChannelVersionInfo channelInfo, PluginReloadCapability? pluginReload = null);
    Task DownloadAndLaunchCslAsync(ChannelVersionInfo channelInfo);
}
