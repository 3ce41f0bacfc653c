/*
 * Pairs a step's display state with its label; generated properties notify bindings when either
 * changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using mireTro.Installer.Ui.Controls;

namespace mireTro.Installer.ViewModels;

public partial class WizardStepViewModel : ObservableObject
{
    [ObservableProperty]
    private WizardStepState _state;

    [ObservableProperty]
    private string _stepText = "";
}
