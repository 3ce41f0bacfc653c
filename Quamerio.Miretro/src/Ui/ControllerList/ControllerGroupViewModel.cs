/*
 * Holds a named group of controller entries and keeps SortedControllers, a copy ordered by
 * callsign, rebuilt whenever Controllers changes.
 */
using System.Collections.Specialized;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using Quamerio.Miretro.Bootstrapping;

namespace Quamerio.Miretro.Ui.ControllerList
{
	public partial class ControllerGroupViewModel : ObservableViewModelBase
	{

		public ControllerGroupViewModel(string name, GroupType groupType)
		{
			Name = name;
			_groupType = groupType;
			// Until the first add or remove, SortedControllers stays null.
			Controllers.CollectionChanged += ControllersOnCollectionChanged;
		}

		public readonly ObservableCollection<ControllerListEntryViewModel> Controllers = new ObservableCollection<ControllerListEntryViewModel>();

		public string Name { get; }

		private void ControllersOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// A new collection replaces the old one, so bindings are notified through the
			// generated property rather than item by item.
			SortedControllers = new ObservableCollection<ControllerListEntryViewModel>(Controllers.OrderBy(x => x.Callsign).Select(y => y));
		}

		[ObservableProperty]
		ObservableCollection<ControllerListEntryViewModel> _sortedControllers;
		private readonly GroupType _groupType;
	}
}
