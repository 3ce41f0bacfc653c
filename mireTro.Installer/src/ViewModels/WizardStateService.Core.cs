/*
 * Holds the wizard's settings as observable properties: the toolkit generator makes each
 * underscored field a public property that raises change notifications, so bound views follow any
 * value a step sets.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace mireTro.Installer.ViewModels;

public partial class WizardStateService : ObservableObject
{
    [ObservableProperty]
    private string _miretroInstallFolder = "";

    [ObservableProperty]
    private ObservableCollection<string> _xplaneInstances = [];

    [ObservableProperty]
    private bool _skipPluginInstall;

    [ObservableProperty]
    private string _quamerioCid = "";

    [ObservableProperty]
    private string _quamerioPassword = "";

    /// <summary>
    /// Both shortcut options start enabled, while the other flags start false.
    /// </summary>
    [ObservableProperty]
    private bool _createDesktopShortcut = true;

    [ObservableProperty]
    private bool _createStartMenuShortcut = true;

    [ObservableProperty]
    private bool _removeLegacyDesktopClient;
}
