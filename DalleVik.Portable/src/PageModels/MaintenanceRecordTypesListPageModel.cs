/*
 * Lets the user pick maintenance record types with a list of switches and writes the choice back
 * into a collection it was handed. The constructor creates one switch for each enum value except
 * Unspecified, with every switch off. When the page is navigated to, the caller's collection
 * becomes RecordTypes and the switches matching its entries are turned on. When the page is
 * navigated away from, that same collection instance is cleared and refilled from the switches
 * that are on, so the caller sees the result without any copy being returned.
 */
using System;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using DalleVik.Portable.Models;
using System.Linq;

namespace DalleVik.Portable.PageModels
{
	public class MaintenanceRecordTypesListPageModel : PageModelBase
	{
		private CommandEx doneCommand;
		
		private ObservableCollection<MaintenanceRecordType> recordTypes;
		public ObservableCollection<MaintenanceRecordType> RecordTypes
		{
			get
			{
				return recordTypes;
			}
			set
			{
				if (recordTypes == value)
				{
					return;
				}
				
				recordTypes = value;
				RaisePropertyChanged();
			}
		}
		
		private ObservableCollection<SwitchWithIconViewModel> switches;
		public ObservableCollection<SwitchWithIconViewModel> Switches
		{
			get
			{
				return switches;
			}
			set
			{
				if (switches == value)
				{
					return;
				}
				
				switches = value;
				RaisePropertyChanged();
			}
		}


		public MaintenanceRecordTypesListPageModel()
		{
			Switches = new ObservableCollection<SwitchWithIconViewModel>();
			
			// The names are used only for their count, which matches the number of values, so
			// values[i] visits every enum member once.
			var names = Enum.GetNames(typeof(MaintenanceRecordType));
			var values = Enum.GetValues(typeof(MaintenanceRecordType))
							.Cast<MaintenanceRecordType>()
							.ToArray();
			var nameLength = names.Length;
		
			for (int i = 0; i < nameLength; ++i)
			{
				var type = values[i];
				if(type == MaintenanceRecordType.Unspecified)
					continue;
				var vm = new SwitchWithIconViewModel{ Value = type, IsOn = false};
				Switches.Add(vm);
			}
			
			// This handler is attached after the loop, so the initial adds do not trigger it. It
			// fires only when switches are added or removed, not when a switch's IsOn changes.
			Switches.CollectionChanged += (sender, e) => UpdateRecordTypes();
			RecordTypes = new ObservableCollection<MaintenanceRecordType>();
		}
		
		public CommandEx DoneCommand { 
			get { 
				// Created once on first access. A null argument is passed to GoBack as false, and
				// any other argument must be a bool or the cast throws.
				return doneCommand ?? (doneCommand = new CommandEx(async args => await GoBack(args != null ? (bool)args : false), (_ => true), "DoneCommand")); 
			} 
		}
		
		protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
		{
			// This is a cast, not a copy, so RecordTypes is the caller's own collection, and later
			// edits to it reach the caller.
			this.RecordTypes = (ObservableCollection<MaintenanceRecordType>)navEventArgs.Parameter;
			if (RecordTypes != null)
			{
				var switchArray = this.Switches.ToArray();
				foreach (var type in RecordTypes)
				{
					// First throws if an entry has no switch, for example Unspecified, since no
					// switch is created for that value.
					var matchingSwitch = switchArray.First(s => (MaintenanceRecordType)s.Value == type);
					matchingSwitch.IsOn = true;
				}
			}
			await Task.Delay(0);
		}
		
		protected override async Task OnNavigatingFrom(PageModelNavigationMode navMode)
		{
			UpdateRecordTypes();
			await Task.Delay(0);
		}
		
		private void UpdateRecordTypes()
		{
			// When no collection was passed on navigation, the method returns and there is nothing
			// to write back.
			if (this.RecordTypes == null)
			{
				return;
			}
			RecordTypes.Clear();
			foreach (var sw in this.Switches)
			{
				if (!sw.IsOn)
					continue;
				this.RecordTypes.Add((MaintenanceRecordType)sw.Value);
			}
		}
	}
}
