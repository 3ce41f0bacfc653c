/*
 * Pairs a tab's header text with the view model that the tab displays.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Quamerio.Miretro.Ui.Settings;

public partial class TabViewModel : ObservableViewModelBase
{
    [ObservableProperty] private string _header;
    [ObservableProperty] private object _viewModel;
}
