/*
 * Shows the helmet-detection behaviors a vehicle can use and returns the user's choice. When
 * navigated to with a Vehicle parameter, it builds three options: no start, limit speed and
 * warning only. The limit-speed title comes from the display-type service for that vehicle, and
 * the option matching the vehicle's current setting is marked selected. SelectOptionCommand
 * returns the chosen option through GoBack, and CancelCommand returns false.
 */
using DalleVik.Portable.ViewModels;

namespace DalleVik.Portable.PageModels
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;
	using DalleVik.Portable.Models;
	using DalleVik.Portable.PageModels;

	public class HelmetBehaviorPageModel : PageModelBase
	{
		private readonly IB1DisplayTypeService b1DisplayTypeService;
		private CommandEx selectOptionCommand;
		private CommandEx cancelCommand;

		public HelmetBehaviorPageModel(IB1DisplayTypeService b1DisplayTypeService)
		{
			this.b1DisplayTypeService = b1DisplayTypeService;
		}

		/// <summary>
		/// Change notification comes only from replacing the whole list; setting IsSelected on an
		/// item does not pass through this setter.
		/// </summary>
		private List<HelmetBehavior> helmetBehaviors;
		public List<HelmetBehavior> HelmetBehaviors
		{
			get
			{
				return this.helmetBehaviors;
			}

			set
			{
				if (Equals(this.HelmetBehaviors, value)) { return; }
				this.helmetBehaviors = value;
				RaisePropertyChanged();
			}
		}

		protected override Task OnNavigatedTo(PageModelNavigationEventArgs navEventArgs)
		{
			var navigatedTo = navEventArgs?.Parameter;
			// A null or non-Vehicle parameter leaves HelmetBehaviors unset.
			var currentVehicle = navigatedTo as Vehicle;
			if (currentVehicle != null)
			{
				// The limit-speed text depends on the vehicle, so it comes from the service
				// instead of a fixed string resource.
				var limitSpeedDescriptoin = b1DisplayTypeService.GetHelmentBehaviorLimitSpeedTextForVehicle(currentVehicle);
				this.HelmetBehaviors = new List<HelmetBehavior>()
				{
					new HelmetBehavior()
					{
						Behavior = HelmetBehaviorsEnum.NoStart,
						Title = StringResources.HelmetBehaviorNoStart
					},
					new HelmetBehavior()
					{
						Behavior = HelmetBehaviorsEnum.LimitSpeed,
						Title = limitSpeedDescriptoin
					},
					new HelmetBehavior()
					{
						Behavior = HelmetBehaviorsEnum.WarningOnly,
						Title = StringResources.HelmetBehaviorWarningOnly
					},
				};

				// Pre-selects the entry whose Behavior equals the vehicle's current setting; if no
				// entry matches, none is selected.
				if (currentVehicle?.VehicleIntegrationProperties?.HelmetDetectionBehavior != null)
				{
					var selectedBehavior = this.HelmetBehaviors.FirstOrDefault(hb => hb.Behavior == currentVehicle.VehicleIntegrationProperties.HelmetDetectionBehavior);
					if (selectedBehavior != null)
					{
						selectedBehavior.IsSelected = true;
					}
				}
			}

			return base.OnNavigatedTo(navEventArgs);
		}

		public CommandEx SelectOptionCommand
		{
			get
			{
				return this.selectOptionCommand ?? (this.selectOptionCommand = new CommandEx(async obj =>
				{
					// The command parameter is cast straight to HelmetBehavior and handed back,
					// while CancelCommand hands back false instead.
					var option = (HelmetBehavior)obj;
					await GoBack(option);
				}));
			}
		}

		public CommandEx CancelCommand
		{
			get
			{
				return this.cancelCommand ?? (this.cancelCommand = new CommandEx(async () =>
				{
					await GoBack(false);
				}));
			}
		}
	}
}
