namespace Quamerio.Miretro.PluginSdk
{
    public interface IPluginManager
    {
        /// <summary>
        /// Loads the plugins from the data folder's plugins folder and hands each the broker.
        /// </summary>
        void LoadPlugins();
    }
}
