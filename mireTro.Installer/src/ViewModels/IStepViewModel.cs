using System.Windows.Input;

namespace mireTro.Installer.ViewModels;

/// <summary>
/// Interface for step view models that support validation and completion
/// </summary>
public interface IStepViewModel
{
    /// <summary>
    /// Determines if the step is valid and ready to advance
    /// </summary>
    bool IsValid { get; }

    /// <summary>
    /// Command to trigger when the step is complete
    /// </summary>
    ICommand CompleteCommand { get; }

    /// <summary>
    /// If true, the wizard should automatically advance to the next step after completion
    /// If false, the step cannot advance and user may need to take additional actions
    /// Default is true for most steps
    /// </summary>
    bool ShouldAdvanceAfterComplete => true;
}
