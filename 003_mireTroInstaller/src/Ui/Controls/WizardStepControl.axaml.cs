using Avalonia;
using Avalonia.Controls;
using Avalonia.Styling;

namespace mireTro.Installer.Ui.Controls;

public partial class WizardStepControl : UserControl
{
    /// <summary>
    /// Registered as "StepText", the name the template's TemplateBinding reads for the label.
    /// </summary>
    public static readonly StyledProperty<string> StepTextProperty =
        AvaloniaProperty.Register<WizardStepControl, string>("StepText");

    public static readonly StyledProperty<WizardStepState> StepStateProperty =
        AvaloniaProperty.Register<WizardStepControl, WizardStepState>(nameof(StepState), WizardStepState.Inactive);

    /// <summary>
    /// Getter only, so the state is set through SetValue, styles or bindings.
    /// </summary>
    public WizardStepState StepState => GetValue(StepStateProperty);

    static WizardStepControl()
    {
        StepStateProperty.Changed.AddClassHandler<WizardStepControl>((control, _) =>
        {
            // Pseudo-class is the enum name, e.g. Completed gives ":Completed".
            control.PseudoClasses.Add(control.StepState.ToString());
        });
    }

    public WizardStepControl()
    {
        InitializeComponent();
        // The default Inactive raises no Changed event, so the starting pseudo-class is added
        // here.
        PseudoClasses.Add(StepState.ToString());
    }
}
