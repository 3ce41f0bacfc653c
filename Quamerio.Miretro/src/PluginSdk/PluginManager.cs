/*
 * Looks for plugin DLLs in the data folder's plugins folder, including nested folders. It loads
 * each one and creates every public concrete IPlugin type it exports, then initializes each with
 * the broker. Failures are caught one file at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Serilog;
using Quamerio.Miretro.Io;

namespace Quamerio.Miretro.PluginSdk
{
    /// <summary>
    /// Loads every assembly under the plugins folder, creates each <see cref="IPlugin"/> class it
    /// exports and initializes it with the broker. A plugin that fails to load is logged and
    /// skipped.
    /// </summary>
    public class PluginManager : IPluginManager
    {
        private readonly IBroker _broker;
        private readonly List<IPlugin> _plugins = [];

        public PluginManager(PluginBroker broker)
        {
            _broker = broker;
        }

        public void LoadPlugins()
        {
            LoadPlugins(PathProvider.PluginsFolderPath);
        }

        internal void LoadPlugins(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Log.Information("No plugins folder at {Folder}", folder);
                return;
            }

            // Searches every subfolder, not only the top level.
            foreach (var file in Directory.EnumerateFiles(folder, "*.dll", SearchOption.AllDirectories))
            {
                try
                {
                    // Only public, concrete classes that implement IPlugin are taken.
                    var pluginTypes = Assembly.LoadFrom(file).GetExportedTypes()
                        .Where(type => typeof(IPlugin).IsAssignableFrom(type) && type is { IsAbstract: false, IsInterface: false });
                    foreach (var type in pluginTypes)
                    {
                        // Needs a parameterless constructor. If creating or initializing one type
                        // throws, the file's remaining types are skipped, while plugins already
                        // created from it stay loaded.
                        var plugin = (IPlugin)Activator.CreateInstance(type)!;
                        plugin.Initialize(_broker);
                        _plugins.Add(plugin);
                        Log.Information("Loaded plugin {Plugin} from {File}", type.FullName, file);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(ex, "Failed to load plugin {File}; skipping it", file);
                }
            }
        }
    }
}
