/*
 * Wizard step indicator that exposes its label and step state as styled properties, turning the
 * state into a pseudo-class named after the enum value. The constructor sets the first class, and
 * a class-wide change handler then replaces it on every state change.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;

namespace mireTro.Installer.Ui.Controls;

public partial class WizardStepControl : UserControl
{
    public static readonly StyledProperty<string> StepTextProperty =
        AvaloniaProperty.Register<WizardStepControl, string>("StepText");

    public static readonly StyledProperty<WizardStepState> StepStateProperty =
        AvaloniaProperty.Register<WizardStepControl, WizardStepState>(nameof(StepState), WizardStepState.Inactive);

    public string StepText
    {
        get => GetValue(StepTextProperty);
        set => SetValue(StepTextProperty, value);
    }

    public WizardStepState StepState
    {
        get => GetValue(StepStateProperty);
        set => SetValue(StepStateProperty, value);
    }

    static WizardStepControl()
    {
        // Removing the old state's class before adding the new one leaves only the current state
        // for styles to match.
        StepStateProperty.Changed.AddClassHandler<WizardStepControl>((control, e) =>
        {
            if (e.OldValue is WizardStepState oldState)
                control.PseudoClasses.Remove(oldState.ToString());
            control.PseudoClasses.Add(control.StepState.ToString());
        });
    }

    public WizardStepControl()
    {
        InitializeComponent();
        // The default Inactive value raises no change, so its class is added here.
        PseudoClasses.Add(StepState.ToString());
    }
}
