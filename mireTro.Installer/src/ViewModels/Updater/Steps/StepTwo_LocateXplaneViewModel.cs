using System.Collections.ObjectModel;
using Quamerio.Miretro.Shared.MessageBox;
using mireTro.Installer.ViewModels.Installer.Steps;

namespace mireTro.Installer.ViewModels.Updater.Steps;

/// <summary>
/// The update and CSL wizards' X-Plane step: the install wizard's, under the name their views
/// bind. With no X-Plane found it may still continue, and only the client is updated.
/// </summary>
public class StepTwo_LocateXplaneViewModel(WizardStateService stateService, MessageBoxOverlayViewModel messageBoxOverlay)
    : Installer.Steps.StepTwo_LocateXplaneViewModel(stateService, messageBoxOverlay), IStepViewModel
{
    public ObservableCollection<XplaneInstallation> XplaneInstallations => Installations;

    public new bool IsValid => Installations.Count == 0 || base.IsValid;
}
