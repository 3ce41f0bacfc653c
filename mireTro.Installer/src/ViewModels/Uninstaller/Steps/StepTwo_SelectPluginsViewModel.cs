using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using mireTro.Installer.Io;
using mireTro.Installer.ViewModels.Installer.Steps;

namespace mireTro.Installer.ViewModels.Uninstaller.Steps;

/// <summary>
/// Lists the detected X-Plane installations that hold a mireTro plugin folder, all selected.
/// </summary>
public partial class StepTwo_SelectPluginsViewModel : ObservableObject
{
    public ObservableCollection<XplaneInstallation> PluginInstalls { get; } = new(
        XplaneInstallationLocator.FindValidXPlaneInstances()
            .Where(XplaneInstallationLocator.HasMiretroPlugin)
            .Select(path => new XplaneInstallation(path)));

    public bool HasPluginInstalls => PluginInstalls.Count > 0;
}
