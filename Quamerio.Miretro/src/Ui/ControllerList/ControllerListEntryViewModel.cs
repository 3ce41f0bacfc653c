/*
 * Represents one controller in the list and exposes commands that turn a chosen entry into
 * event-bus messages: open a private chat, request the controller's ATIS, or tune COM1 or COM2.
 */
using System;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Serilog;
using Quamerio.Miretro.Events.EventBus;
using Quamerio.Miretro.Networking.XplaneAdapter.Types;
using Quamerio.Miretro.Events;

namespace Quamerio.Miretro.Ui.ControllerList
{
	public partial class ControllerListEntryViewModel : ObservableViewModelBase
	{

		public ControllerListEntryViewModel(string callsign, string frequency, string name, string toolTip)
		{
			Callsign = callsign;
			Frequency = frequency;
			Name = name;
			ToolTip = toolTip;

			// The suffix check ignores case, so a callsign such as abc_atis also marks the entry
			// as ATIS.
			IsAtisEntry = callsign.ToUpperInvariant().EndsWith("_ATIS");
		}

		[ObservableProperty]
		private string _frequency;

		[ObservableProperty]
		private string _callsign;

		[ObservableProperty]
		private string _name;

		[ObservableProperty]
		private string _toolTip;

		/// <summary>
		/// The constructor does not set this, so it stays 0 until assigned, and the tune commands
		/// treat 0 as no frequency.
		/// </summary>
		[ObservableProperty]
		private int _xplaneFrequency;

		[ObservableProperty]
		private bool _isAtisEntry;

		[RelayCommand]
		private void SendPrivateMessage(ControllerListEntryViewModel e)
		{
			if (e.Callsign != null)
			{
				EventBus.Instance.Publish(new StartChatSession(e.Callsign));
			}
		}

		[RelayCommand]
		private void RequestControllerInfo(ControllerListEntryViewModel e)
		{
			if(e.Callsign != null)
			{
				EventBus.Instance.Publish(new RequestControllerAtis(e.Callsign));
			}
		}

		[RelayCommand]
		private void TuneCom1Radio(ControllerListEntryViewModel e)
		{
			if (e.XplaneFrequency > 0)
			{
				EventBus.Instance.Publish(new TuneRadioFrequency(RadioStack.Com1, e.XplaneFrequency));
			}
		}

		[RelayCommand]
		private void TuneCom2Radio(ControllerListEntryViewModel e)
		{
			if (e.XplaneFrequency > 0)
			{
				EventBus.Instance.Publish(new TuneRadioFrequency(RadioStack.Com2, e.XplaneFrequency));
			}
		}
	}
}
