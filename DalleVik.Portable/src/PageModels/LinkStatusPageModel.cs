/*
 * Backs a link status screen by mirroring an ILinkDataHandler's connection and incoming data into
 * bindable properties. The constructor sets the initial display values, subscribes to
 * LinkStateChanged, builds the fixed list of packet view models and then creates the connect and
 * disconnect commands. Each link event updates the status text, shows an alert, or, for new data,
 * pushes hex strings and measure values into the matching packet entries. After any event, and
 * after a connect or a successful disconnect, both commands re-query CanExecute so their enabled
 * state follows IsConnected.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using DalleVik.Portable.BluetoothLink;
using DalleVik.Portable.Models;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
	public class LinkStatusPageModel : PageModelBase
	{
		/// <summary>
		/// Shared by the commands' actions and predicates and by the event handler; all connection
		/// state is read from it rather than kept here.
		/// </summary>
		private readonly ILinkDataHandler linkDataHandler;

		/// <summary>
		/// Backing fields are hidden from the debugger so only the notifying properties appear when
		/// inspecting the object.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _connectStatus;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private string _device;

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private long _totalBytes;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private ObservableCollection<LinkPacketViewModel> _linkPacketViewModels;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CommandEx _connectCommand;
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private CommandEx _disconnectCommand;

		public LinkStatusPageModel(ILinkDataHandler linkDataHandler)
		{
			// _device and _connectStatus start null, so these two assignments raise
			// PropertyChanged. TotalBytes already defaults to 0, so its setter returns early and
			// raises nothing.
			Device = "None";
			ConnectStatus = "Disconnected";
			TotalBytes = 0;

			this.linkDataHandler = linkDataHandler;
			// The handler is attached before the packet list and the commands are assigned, and
			// HandleLinkConnectionChanged reads both.
			this.linkDataHandler.LinkStateChanged += HandleLinkConnectionChanged;

			InitializeMessageViews();

			// Connect's return value becomes the displayed device name. Both commands are then
			// refreshed, because the result of IsConnected may have changed.
			ConnectCommand = new CommandEx(() => {
				Device = linkDataHandler.Connect();
				ConnectCommand.ChangeCanExecute();
				DisconnectCommand.ChangeCanExecute();
			}, () => !linkDataHandler.IsConnected);

			// The commands are refreshed only when Disconnect reports success. A failed disconnect
			// leaves the enabled states as they were until the next link event refreshes them.
			DisconnectCommand = new CommandEx(() => {
				var result = linkDataHandler.Disconnect();
				if (result) {
					ConnectCommand.ChangeCanExecute();
					DisconnectCommand.ChangeCanExecute();
				}
			}, () => linkDataHandler.IsConnected);
		}

		public string ConnectStatus
		{
			get { return _connectStatus; }
			set
			{
				// The static string.Equals compares ordinally and accepts nulls, so an unchanged
				// value, including null to null, raises no PropertyChanged.
				if (string.Equals(_connectStatus, value))
					return;

				_connectStatus = value;
				RaisePropertyChanged("ConnectStatus");
			}
		}

		public string Device
		{
			get { return _device; }
			set
			{
				if (string.Equals(_device, value))
					return;

				_device = value;
				RaisePropertyChanged("Device");
			}
		}

		public long TotalBytes
		{
			get { return _totalBytes; }
			set
			{
				if (_totalBytes == value)
					return;

				_totalBytes = value;
				RaisePropertyChanged("TotalBytes");
			}
		}

		public ObservableCollection<LinkPacketViewModel> LinkPacketViewModels
		{
			get { return _linkPacketViewModels; }
			set
			{
				// This is a reference comparison, so assigning a different collection with the
				// same contents still raises a notification.
				if (_linkPacketViewModels == value)
					return;

				_linkPacketViewModels = value;
				RaisePropertyChanged("LinkPacketViewModels");
			}
		}

		public CommandEx ConnectCommand
		{
			get { return _connectCommand; }
			private set
			{
				if (_connectCommand == value)
					return;

				_connectCommand = value;
				RaisePropertyChanged("ConnectCommand");
			}
		}

		public CommandEx DisconnectCommand
		{
			get { return _disconnectCommand; }
			private set
			{
				if (_disconnectCommand == value)
					return;

				_disconnectCommand = value;
				RaisePropertyChanged("DisconnectCommand");
			}
		}

		/// <summary>
		/// Runs on every LinkStateChanged event and translates the event type into UI state. Event
		/// types with no case here change nothing but still reach the command refresh at the end.
		/// </summary>
		private void HandleLinkConnectionChanged(object sender, LinkStateChangedEventArgs linkArgs)
		{
			switch (linkArgs.LinkEventType) {
				case LinkEventType.Connecting:
					ConnectStatus = "Connecting...";
					break;
				case LinkEventType.Connected:
					ConnectStatus = "Connected";
					break;
				case LinkEventType.Disconnected:
					ConnectStatus = "Disconnected";
					break;
				case LinkEventType.ConnectFailure:
					// A connect failure shows an alert and leaves ConnectStatus as it was; the
					// status text changes only through the Connecting, Connected and Disconnected
					// cases.
					DialogService.Alert("Failed to connect to AlbeTia Link.", "AlbeTia Link", null);
					break;
				case LinkEventType.NewData:
					// Each key in the new data is matched against the packet list. Keys with no
					// matching entry are skipped, and when several entries match, FirstOrDefault
					// updates only the first.
					foreach (int dataId in linkArgs.LinkData.DataIdToMessageHexString.Keys) {
						LinkPacketViewModel linkPacketViewModel = LinkPacketViewModels.FirstOrDefault(p => {
							// Entries with Address -1 match on the low 16 bits of the key only, so
							// Id 0xF004 matches both 0x0000F004 and 0x0012F004.
							if (p.Address == -1) {
								return p.Id == (dataId & 0x0000FFFF);
							}
							// Other entries must match the whole key, with Address in the upper
							// bits. For example, Address 0xF9 and Id 0x0000 give (0xF9 << 16) | 0
							// = 0x00F90000.
							return ((p.Address << 16) | p.Id) == dataId;
						});
						if (linkPacketViewModel != null) {
							linkPacketViewModel.MessageHexString = linkArgs.LinkData.DataIdToMessageHexString[dataId];
							// Every measure receives the whole LinkData, not just this key's
							// value, and applies it itself.
							foreach (LinkMeasureViewModel measureViewModel in linkPacketViewModel.Measures) {
                                measureViewModel.ApplyLinkData(linkArgs.LinkData);
							}
						}
					}
					// The total is taken from the handler's data after the loop rather than
					// accumulated here, so it always reflects the handler's own count.
					TotalBytes = linkArgs.LinkData.TotalBytes;
					break;
			}
			// Refreshing here keeps the buttons in step with connection changes that the handler
			// reports on its own, outside the two commands.
			ConnectCommand.ChangeCanExecute();
			DisconnectCommand.ChangeCanExecute();
		}

		/// <summary>
		/// Builds the fixed table of packet entries, each pairing an Id with the measures it feeds.
		/// Each measure's FormatValue lambda turns the applied data into display text through
		/// LinkMeasureViewModel.Format, which takes the value plus, in some entries, a number and a
		/// unit suffix. The firmware entry is the only one that sets Address, so it is the only one
		/// matched on the full combined key. All other entries keep LinkPacketViewModel's default
		/// Address.
		/// </summary>
		private void InitializeMessageViews()
		{
			// Assigning through the property raises PropertyChanged for LinkPacketViewModels, so a
			// view already bound to the page model picks up the new list.
			LinkPacketViewModels = new ObservableCollection<LinkPacketViewModel> {
				new LinkPacketViewModel() { Id = 0xF004, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "RPM", FormatValue = s => LinkMeasureViewModel.Format(s.Rpm) },
					new LinkMeasureViewModel { Title = "Engine Load", FormatValue = s => LinkMeasureViewModel.Format(s.EngineLoad) },
				} },
				new LinkPacketViewModel() { Id = 0xF005, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Gear", FormatValue = s => LinkMeasureViewModel.Format(s.Gear) }
				} },
				new LinkPacketViewModel() { Id = 0xFE6C, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Direction", FormatValue = s => LinkMeasureViewModel.Format(s.EngineDirection) }
				} },
				new LinkPacketViewModel() { Id = 0xFEE5, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Hours", FormatValue = s => LinkMeasureViewModel.Format(s.EngineHours) }
				} },
				new LinkPacketViewModel() { Id = 0xFEF1, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Speed", FormatValue = s => LinkMeasureViewModel.Format(s.VehicleSpeed, " kph") },
					new LinkMeasureViewModel { Title = "Brake Switch", FormatValue = s => LinkMeasureViewModel.Format(s.BrakeSwitch) }
				} },
				new LinkPacketViewModel() { Id = 0xFEF2, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Throttle", FormatValue = s => LinkMeasureViewModel.Format(s.ThrottlePosition, "%") },
					new LinkMeasureViewModel { Title = "Fuel Rate", FormatValue = s => LinkMeasureViewModel.Format(s.FuelRate, 3, " L/hr") },
					new LinkMeasureViewModel { Title = "Average Economy", FormatValue = s => LinkMeasureViewModel.Format(s.AverageEconomy, 3, " mpg") }
				} },
				new LinkPacketViewModel() { Id = 0xFEFC, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Fuel Level", FormatValue = s => LinkMeasureViewModel.Format(s.FuelLevel, "%") },
				} },
				new LinkPacketViewModel() { Id = 0xFE66, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "RPM (Snow)", FormatValue = s => LinkMeasureViewModel.Format(s.RpmSnow) },
				} },
				new LinkPacketViewModel() { Id = 0xFE67, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "EPS Torque", FormatValue = s => LinkMeasureViewModel.Format(s.EpsInputTorque, 1, " N-m") },
				} },
				new LinkPacketViewModel() { Id = 0xFFEB, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Pedal", FormatValue = s => LinkMeasureViewModel.Format(s.PedalPosition, "%") },
				} },
				new LinkPacketViewModel() { Id = 0xFFC1, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Odometer", FormatValue = s => LinkMeasureViewModel.Format(s.Odometer, "m") },
				} },
				new LinkPacketViewModel() { Id = 0xFFF4, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "AWD", FormatValue = s => LinkMeasureViewModel.Format(s.AllWheelDrive) },
					new LinkMeasureViewModel { Title = "Turf Mode", FormatValue = s => LinkMeasureViewModel.Format(s.Turf) },
					new LinkMeasureViewModel { Title = "ADC", FormatValue = s => LinkMeasureViewModel.Format(s.ActiveDescent) },
				} },
				new LinkPacketViewModel() { Id = 0xFFFE, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Engine Temp", FormatValue = s => LinkMeasureViewModel.Format(s.EngineTemp, " C") },
					new LinkMeasureViewModel { Title = "Intake Temp", FormatValue = s => LinkMeasureViewModel.Format(s.AirIntakeTemp, " C") },
					new LinkMeasureViewModel { Title = "Barometer", FormatValue = s => LinkMeasureViewModel.Format(s.Barometer, 3, " kPa") },
				} },
				new LinkPacketViewModel() { Id = 0xFFFF, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Battery", FormatValue = s => LinkMeasureViewModel.Format(s.BatteryVoltage, 1, "V") },
				} },
				new LinkPacketViewModel() { Id = 0xFF09, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Control Temp", FormatValue = s => LinkMeasureViewModel.Format(s.GemControllerTemp, " C") },
					new LinkMeasureViewModel { Title = "Motor Temp", FormatValue = s => LinkMeasureViewModel.Format(s.GemMotorTemp, " C") },
				} },
				new LinkPacketViewModel() { Id = 0xFF0E, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Battery Pack", FormatValue = s => LinkMeasureViewModel.Format(s.GemBatteryCurrent, 1, "A") },
					new LinkMeasureViewModel { Title = "Battery Pack", FormatValue = s => LinkMeasureViewModel.Format(s.GemBatteryVoltage, 1, "V") },
				} },
				new LinkPacketViewModel() { Id = 0xFF0F, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "State of Charge", FormatValue = s => LinkMeasureViewModel.Format(s.GemStateOfCharge, 1, "%") },
					new LinkMeasureViewModel { Title = "Battery Capacity", FormatValue = s => LinkMeasureViewModel.Format(s.GemBatteryCapacity, 1, "Wh") },
				} },
				new LinkPacketViewModel() { Id = 0xFF10, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Battery Health", FormatValue = s => LinkMeasureViewModel.Format(s.GemStateOfHealth, 1, "%") },
				} },
				new LinkPacketViewModel() { Id = 0xFF12, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Charge Status", FormatValue = s => LinkMeasureViewModel.Format(s.GemChargeStatus) },
				} },
				new LinkPacketViewModel() { Id = 0xFF14, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Efficiency", FormatValue = s => LinkMeasureViewModel.Format(s.GemEfficiency, 1, "Wh/km") },
					new LinkMeasureViewModel { Title = "Range", FormatValue = s => LinkMeasureViewModel.Format(s.GemRange, 1, "km") }
				} },
				new LinkPacketViewModel() { Id = 0xFF15, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Charge Time", FormatValue = s => LinkMeasureViewModel.Format(s.GemChargeTime, 1, "min") },
					new LinkMeasureViewModel { Title = "AC Energy Used", FormatValue = s => LinkMeasureViewModel.Format(s.GemEnergyUsed, 1, "kWh") }
				} },
				new LinkPacketViewModel() { Id = 0x0000, Address = 0xF9, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Firmware Version", FormatValue = s => s.Version }
				} },
				new LinkPacketViewModel() { Id = 0xFEDA, Measures = new ObservableCollection<LinkMeasureViewModel> {
					new LinkMeasureViewModel { Title = "Model", FormatValue = s => s.EcuInfo.Model },
					new LinkMeasureViewModel { Title = "VIN", FormatValue = s => s.EcuInfo.Vin }
				} }
			};
		}
	}
}
