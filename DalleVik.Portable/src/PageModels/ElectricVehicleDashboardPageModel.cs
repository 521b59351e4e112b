/*
 * Presents live readings of an electric vehicle, such as charge, output power, driving or charging
 * mode, range and charge time, as bindable properties for a dashboard page. The constructor
 * attaches HandleLinkConnectionChanged to the link handler and connects it if needed. Each NewData
 * event then overwrites the properties. OnNavigatedTo picks ConnectedVehicle from the stored
 * user's vehicles, and that choice decides whether GetVehicleEfficiencyStats can supply the bounds
 * used for the range band. Vehicle-list and link-state messages re-run OnNavigatedTo so the chosen
 * vehicle follows changes in either.
 */
namespace DalleVik.Portable.PageModels
{
	using System;
	using System.Linq;
	using System.Threading.Tasks;
	using Portable.BluetoothLink;
	using DalleVik.Portable.Models;
	using DalleVik.Portable.Storage;
	using DalleVik.Portable.Services;
	using Splat;
	using Xamarin.Forms;
	using Vehicle = DalleVik.Portable.Models.Vehicle;

	public class ElectricVehicleDashboardPageModel : PageModelBase, IEnableLogger, IMessenger
	{
		/// <summary>
		/// Charging and Driving Mode Values
		/// </summary>
		public const Int32 ModeCharging = 0;
		private const Int32 ModeDriving = 1;

		private string _charge;
		private int _chargeRaw;
		private float _efficiencyRaw;
		private Distance _rangeMaxRaw;
		private Distance _rangeMinRaw;
		private float _efficiencyPct;
		private string _chargeTimeRemaining;
		private string _chargeCompleteTime;
		private int _mode;
		private string _output;
		private float _outputRaw;
		private Distance _rangeRaw;

		private Vehicle _vehicle;

		private ILinkDataHandler linkDataHandler;

		private UserRepository userRepo;

		/// <summary>
		/// Display defaults are set before the link is wired, so bound views show zeros until the
		/// first NewData event. The handler is attached before Connect so that state changes raised
		/// while connecting reach it.
		/// </summary>
		public ElectricVehicleDashboardPageModel(ILinkDataHandler linkDataHandler, UserRepository userRepo)
		{
			this.Log().Debug("ElectricVehicleDashboardPageModel.Constructor");

			this.Charge = "0";
			this.Output = "0";
			this.RangeMaxRaw = (Distance)0d;
			this.RangeMinRaw = (Distance)0d;
			this.Mode = ModeCharging;

			this.linkDataHandler = linkDataHandler as ILinkDataHandler;
			linkDataHandler.LinkStateChanged += this.HandleLinkConnectionChanged;
			if (!linkDataHandler.IsConnected)
			{
				linkDataHandler.Connect();
			}

			this.userRepo = userRepo;

			// The task from OnNavigatedTo is stored in OnNavigatedToStatus rather than awaited, so
			// the message callback returns before the user lookup finishes.
			this.SubscribeOnMainThread<VehiclesChangedMesssage>(_ =>
			{
				OnNavigatedToStatus = OnNavigatedTo(null);
			});
			this.SubscribeOnMainThread<LinkStateChangedMessage>(_ =>
			{
				OnNavigatedToStatus = OnNavigatedTo(null);
			});
		}

		/// <summary>
		/// Like every setter below, this returns early on an equal value, so PropertyChanged fires
		/// only on a real change; float properties compare exactly.
		/// </summary>
		public string Charge
		{
			get
			{
				return _charge;
			}
			set
			{
				if (string.Equals(_charge, value))
				{
					return;
				}
				_charge = value;
				this.RaisePropertyChanged(nameof(this.Charge));
			}
		}

		public int ChargeRaw
		{
			get
			{
				return _chargeRaw;
			}
			set
			{
				if (this._chargeRaw == value)
				{
					return;
				}
				this._chargeRaw = value;
				this.RaisePropertyChanged(nameof(this.ChargeRaw));
			}
		}

		public float EfficiencyRaw
		{
			get
			{
				return this._efficiencyRaw;
			}
			set
			{
				if (this._efficiencyRaw == value)
				{
					return;
				}
				this._efficiencyRaw = value;
				this.RaisePropertyChanged(nameof(this.EfficiencyRaw));
			}
		}

		public Distance RangeMaxRaw
		{
			get
			{
				return _rangeMaxRaw;
			}
			set
			{
				if (_rangeMaxRaw == value)
				{
					return;
				}
				_rangeMaxRaw = value;
				this.RaisePropertyChanged(nameof(this.RangeMaxRaw));
			}
		}

		public Distance RangeMinRaw
		{
			get
			{
				return _rangeMinRaw;
			}
			set
			{
				if (_rangeMinRaw == value)
				{
					return;
				}
				_rangeMinRaw = value;
				this.RaisePropertyChanged(nameof(this.RangeMinRaw));
			}
		}

		public float EfficiencyPct
		{
			get
			{
				return this._efficiencyPct;
			}
			set
			{
				if (this._efficiencyPct == value)
				{
					return;
				}
				this._efficiencyPct = value;
				this.RaisePropertyChanged(nameof(this.EfficiencyPct));
			}
		}

		public string ChargeTimeRemaining
		{
			get
			{
				return this._chargeTimeRemaining;
			}
			set
			{
				if (string.Equals(this._chargeTimeRemaining, value))
				{
					return;
				}
				this._chargeTimeRemaining = value;
				this.RaisePropertyChanged(nameof(this.ChargeTimeRemaining));
			}
		}

		public string ChargeCompleteTime
		{
			get
			{
				return this._chargeCompleteTime;
			}
			set
			{
				if (string.Equals(_chargeCompleteTime, value))
				{
					return;
				}
				_chargeCompleteTime = value;
				this.RaisePropertyChanged(nameof(this.ChargeCompleteTime));
			}
		}

		public int Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				if (_mode == value)
				{
					return;
				}
				_mode = value;
				this.RaisePropertyChanged(nameof(this.Mode));
			}
		}

		public string Output
		{
			get
			{
				return this._output;
			}
			set
			{
				if (string.Equals(_output, value))
				{
					return;
				}
				_output = value;
				this.RaisePropertyChanged(nameof(this.Output));
			}
		}

		public float OutputRaw
		{
			get
			{
				return this._outputRaw;
			}
			set
			{
				if (_outputRaw == value)
				{
					return;
				}
				this._outputRaw = value;
				this.RaisePropertyChanged(nameof(this.OutputRaw));
			}
		}

		public Distance RangeRaw
		{
			get
			{
				return _rangeRaw;
			}
			set
			{
				if (this._rangeRaw == value)
				{
					return;
				}
				this._rangeRaw = value;
				this.RaisePropertyChanged(nameof(this.RangeRaw));
			}
		}

		public Vehicle ConnectedVehicle
		{
			get
			{
				return this._vehicle;
			}
			set
			{
				if (this._vehicle == value)
				{
					return;
				}
				this._vehicle = value;
				this.RaisePropertyChanged(nameof(this.ConnectedVehicle));
			}
		}

		/// <summary>
		/// The assigned Command value is ignored; any assignment just switches Mode.
		/// </summary>
		public Command SetModeCharging
		{
			set
			{
				this.Mode = ModeCharging;
			}
		}

		public Command SetModeDriving
		{
			set
			{
				this.Mode = ElectricVehicleDashboardPageModel.ModeDriving;
			}
		}

		/// <summary>
		/// Each read builds a new CommandEx, which navigates to the details page model.
		/// </summary>
		public CommandEx DashboardDetailsCommand
		{
			get
			{
				return new CommandEx(() =>
				{
					this.NavigateTo<ElectricVehicleDashboardDetailsPageModel>();
				},
				"DashboardDetailsCommand");
			}
		}

		/// <summary>
		/// Upper-casing the model name makes the matching case-insensitive. The checks run in
		/// order, so a name containing "CLASSIC" returns null even if it also contains E2, and the
		/// first listed token found wins. Non-GEM vehicles, null vehicles and unmatched names also
		/// give null.
		/// </summary>
		public static EfficiencyStats GetVehicleEfficiencyStats(Vehicle vehicle)
		{
			if (vehicle == null || vehicle.VehicleType != VehicleType.GEM)
				return null;

			var name = vehicle.Model.ToUpper();
			if (name.Contains("CLASSIC"))
				return null;

			if (name.Contains("E2"))
				return new EfficiencyStats(220f, 120f, 85f);

			if (name.Contains("E4"))
				return new EfficiencyStats(250f, 145f, 90f);

			if (name.Contains("E6"))
				return new EfficiencyStats(310f, 170f, 120f);

			if (name.Contains("ELXD"))
				return new EfficiencyStats(310f, 150f, 90f);

			if (name.Contains("RANGER"))
				return new EfficiencyStats(275f, 170f, 145f);

			return null;
		}

		/// <summary>
		/// A vehicle counts as compatible exactly when efficiency bounds exist for it.
		/// </summary>
		public static bool IsCompatibleData(Vehicle vehicle)
		{
			return GetVehicleEfficiencyStats(vehicle) != null;
		}

		/// <summary>
		/// The event arguments are not read, which lets the message subscriptions pass null. If no
		/// stored vehicle is compatible, FirstOrDefault sets ConnectedVehicle to null, which zeroes
		/// the range on the next reading. If there is no user or vehicle list, the previous vehicle
		/// stays.
		/// </summary>
		protected override async Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
		{
			var user = await this.userRepo.Get();
			if (user != null && user.Vehicles != null)
			{
				this.ConnectedVehicle = user.Vehicles
														 .FirstOrDefault(v => IsCompatibleData(v));

				if (ConnectedVehicle != null)
				{
					var efficiency = GetVehicleEfficiencyStats(ConnectedVehicle);
					this.Log().Info("Vehicle: " + this.ConnectedVehicle.Model);
					if (efficiency != null)
					{
						this.Log().Info(" range: " + efficiency.MinEfficiency + " - " + efficiency.MaxEfficiency);
					}
				}

			}
		}

		/// <summary>
		/// Only NewData events are handled; every other link event type is ignored.
		/// </summary>
		private void HandleLinkConnectionChanged(object sender, LinkStateChangedEventArgs linkArgs)
		{
			switch (linkArgs.LinkEventType)
			{
				case LinkEventType.NewData:

					// A missing state of charge is shown as 0 rather than left at its last value.
					this.ChargeRaw = linkArgs.LinkData.GemStateOfCharge ?? 0;
					this.Charge = string.Format("{0}", linkArgs.LinkData.GemStateOfCharge ?? 0);

					//Efficiency
					this.EfficiencyRaw = linkArgs.LinkData.GemEfficiency ?? 0;

					//Output power
					this.OutputRaw = Math.Abs(linkArgs.LinkData.GemPower ?? 0);
					// The sign of the power reading is dropped, so -2.5 shows as "2.5" in either
					// mode.
					this.Output = string.Format("{0:0.0}", this.OutputRaw);

					//Mode (charging/driving)
					if (linkArgs.LinkData.GemChargeStatus ?? false)
					{
						this.Mode = ElectricVehicleDashboardPageModel.ModeCharging;
					}
					else if (!linkArgs.LinkData.GemChargeStatus ?? false)
					{
						// When the charge status is null, neither branch runs and Mode keeps its
						// previous value.
						this.Mode = ElectricVehicleDashboardPageModel.ModeDriving;
					}

					// Range calculation
					var efficiency = GetVehicleEfficiencyStats(this.ConnectedVehicle);
					if (efficiency != null && linkArgs.LinkData.GemBatteryCapacity.HasValue && this.EfficiencyRaw != 0f)
					{
						var eCap = linkArgs.LinkData.GemBatteryCapacity.Value;
						// Dividing by the larger efficiency figure gives the shorter range, so
						// absMinRan is the worst case and absMaxRan the best.
						var absMinRan = eCap / efficiency.MaxEfficiency;
						var absMaxRan = eCap / efficiency.MinEfficiency;
						// EfficiencyRaw is never 0 here, since a missing reading gives 0 and that
						// case takes the else branch below.
						var curRan = eCap / this.EfficiencyRaw;

						this.RangeRaw = Distance.InKilometers(curRan);
						// The displayed band is narrowed toward the current estimate: 40% of the
						// way to the worst case and 50% of the way to the best case. With curRan
						// 100 and absMinRan 80, RangeMin is 92.
						this.RangeMinRaw = Distance.InKilometers(curRan + 0.4f * (absMinRan - curRan));
						this.RangeMaxRaw = Distance.InKilometers(curRan + 0.5f * (absMaxRan - curRan));

						this.Log().Info("Range:{0:f1} AbsMinR:{1:f1} AbsMaxR:{2:f1} Eff:{3:f0} MinEff:{4:f0} MaxEff:{5:f0}", curRan, absMinRan, absMaxRan, this.EfficiencyRaw, efficiency.MinEfficiency, efficiency.MaxEfficiency);
					}
					else
					{
						// Without a compatible vehicle, a capacity reading or an efficiency
						// reading, all three ranges become zero, which makes the spread below zero
						// and EfficiencyPct 0.5.
						this.RangeMinRaw = (Distance)0d;
						this.RangeRaw = (Distance)0d;
						this.RangeMaxRaw = (Distance)0d;
					}

					// Because MinEfficiency is smaller than MaxEfficiency, RangeMin is normally
					// the smaller bound here and the spread is positive.
					var rangeSpread = (float)((double)this.RangeMaxRaw - (double)this.RangeMinRaw);
					// RangeRaw's position between the bounds, clamped to 0..1. With curRan 100,
					// absMinRan 80 and absMaxRan 120, the bounds are 92 and 110, so the result is
					// 8 / 18, about 0.44.
					this.EfficiencyPct = rangeSpread < 0.001f
						? 0.5f
						: Math.Max(
							Math.Min(((float)((double)this.RangeRaw - (double)this.RangeMinRaw)) / rangeSpread, 1f),
							0f);

					//Charge time
					if (linkArgs.LinkData.GemChargeTime != null)
					{
						// Human readable charge time
						var timeFromCharge = TimeSpan.FromMinutes((double)linkArgs.LinkData.GemChargeTime.Value);
						// The reading is taken as minutes; when it is null, both charge-time
						// strings keep their earlier values.
						this.ChargeTimeRemaining = HoursMinutesConverter.ToHoursMinutes(timeFromCharge);

						// Charge complete date/time
						var completeAt = DateTime.Now.Add(timeFromCharge);
						// The completion time is the device's local clock plus the remaining time,
						// shown in 12-hour form.
						this.ChargeCompleteTime = string.Format("complete at {0:h:mm tt}", completeAt);
					}

					break;
			}
		}

		/// <summary>
		/// A null value gives null; otherwise the value gets one decimal place with the units
		/// appended, so 3 and " kW" give "3.0 kW".
		/// </summary>
		private string Format(object value, string units = "")
		{
			return value == null ? null : string.Format("{0:0.0}", value) + units;
		}
	}
}
