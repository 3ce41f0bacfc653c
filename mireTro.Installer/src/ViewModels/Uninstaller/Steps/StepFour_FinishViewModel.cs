using CommunityToolkit.Mvvm.ComponentModel;

namespace mireTro.Installer.ViewModels.Uninstaller.Steps;

public partial class StepFour_FinishViewModel : ObservableObject
{
    /// <summary>
    /// Set by the uninstall step only after a successful uninstall; empty before that.
    /// </summary>
    [ObservableProperty]
    private string _finishMessage = "";
}
