using CommunityToolkit.Mvvm.ComponentModel;

namespace Quamerio.Miretro.Ui;

/// <summary>
/// Base of the view models: property change notification for the views' bindings.
/// </summary>
public abstract class ObservableViewModelBase : ObservableObject
{
}
