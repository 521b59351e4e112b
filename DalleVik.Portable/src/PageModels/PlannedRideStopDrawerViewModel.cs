/*
 * Backs a top drawer that shows the details of one stop on a planned ride. Navigation accepts the
 * stop arguments either directly or wrapped in drawer arguments that also carry a parent entity.
 * From them it records the summary view type and model type, stores a clone of the stop's model,
 * and builds display labels from the stop's current waypoint. GetDetailsDrawerViewModel hands that
 * same Model to a child drawer it creates. The back command publishes event hub messages on a
 * background thread to reselect the parent planned ride and reopen its drawer.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using DalleVik.Portable.Common.Events;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.Messages;
using DalleVik.Portable.Models.Parameters;
using DalleVik.Portable.Models.V2;
using PlannedRide = DalleVik.Portable.Models.V2.PlannedRide;
using DalleVik.Portable.Services;
using DalleVik.Portable.Services.Share;
using Splat;

namespace DalleVik.Portable.PageModels
{
	public class PlannedRideStopDrawerViewModel : TopDrawerViewModel
	{
		/// <summary>
		/// Used only by GetDetailsDrawerViewModel to build child drawer view models.
		/// </summary>
		private readonly IViewModelFactory viewModelFactory;
		private readonly DalleVik.Portable.Services.IMessagingService messagingService;

		private RouteStopViewModel selectedStop;
		/// <summary>
		/// Set only when navigation arrives wrapped in ShowNavigationDrawerArguments; back
		/// navigation acts only when it holds a PlannedRide.
		/// </summary>
		private object parentModel;
		private DalleVik.Portable.Models.RidePlanningSummaryViewType summaryViewType;
		private DalleVik.Portable.Models.Parameters.PlannedRideStopViewModelArguments.ModelTypeValue modelType;
		/// <summary>
		/// Starts as labels built from three null inputs, so bindings see an object before
		/// navigation assigns real labels.
		/// </summary>
		private DalleVik.Portable.Models.V2.PlannedRideWaypointFeatureLabels featureLabels = new PlannedRideWaypointFeatureLabels(null, null, null);
		private bool shouldShowDetails;

		public PlannedRideStopDrawerViewModel(
			DalleVik.Portable.Services.Share.IExternalShareService shareService,
			DalleVik.Portable.Common.Events.IEventHub eventHub,
			DalleVik.Portable.Services.INavigationService navigationService,
			ITopDrawerNavigationService topDrawerNavigationService,
			IFeatureService featureService,
			Acr.UserDialogs.IUserDialogs dialogService,
			DalleVik.Portable.Services.IVehicleDisplayService vehicleDisplayService,
			DalleVik.Portable.Services.IAuthenticationService authenticationService,
			DalleVik.Portable.Services.IConfigurationService configurationService,
			IViewModelFactory viewModelFactory,
			DalleVik.Portable.Services.IMessagingService messagingService,
			DalleVik.Portable.Extensions.IThreadInvocationHelper threadHelper)
			: base(vehicleDisplayService, authenticationService, dialogService, configurationService, shareService, eventHub, topDrawerNavigationService, featureService, navigationService, threadHelper)
		{
			this.viewModelFactory = viewModelFactory;
			this.messagingService = messagingService;
			this.LoadProfile();
		}

		public IFeatureService FeatureService
		{
			get
			{
				return this.featureService;
			}
		}

		public DalleVik.Portable.Services.IMessagingService MessagingService
		{
			get
			{
				return this.messagingService;
			}
		}

		public RouteStopViewModel SelectedStop
		{
			get
			{
				return this.selectedStop;
			}

			set
			{
				// Equality guard: PropertyChanged fires only when a different stop is assigned,
				// and the same pattern holds for every setter below.
				if (object.Equals(this.selectedStop, value))
				{
					return;
				}

				this.selectedStop = value;
				this.RaisePropertyChanged(() => this.SelectedStop);
			}
		}

		public object ParentModel
		{
			get
			{
				return this.parentModel;
			}

			set
			{
				if (object.Equals(this.parentModel, value))
				{
					return;
				}

				this.parentModel = value;
				this.RaisePropertyChanged(() => this.ParentModel);
			}
		}

		public DalleVik.Portable.Models.RidePlanningSummaryViewType SummaryViewType
		{
			get
			{
				return this.summaryViewType;
			}

			set
			{
				if (this.summaryViewType == value)
				{
					return;
				}

				this.summaryViewType = value;
				this.RaisePropertyChanged(() => this.SummaryViewType);
			}
		}

		public DalleVik.Portable.Models.Parameters.PlannedRideStopViewModelArguments.ModelTypeValue ModelType
		{
			get
			{
				return this.modelType;
			}

			// Private, so the model type comes only from the navigation arguments in
			// OnNavigatedTo.
			private set
			{
				if (this.modelType == value)
				{
					return;
				}

				this.modelType = value;
				this.RaisePropertyChanged(() => this.ModelType);
			}
		}

		public DalleVik.Portable.Models.V2.PlannedRideWaypointFeatureLabels FeatureLabels
		{
			get
			{
				return this.featureLabels;
			}

			private set
			{
				if (object.Equals(this.featureLabels, value))
				{
					return;
				}
				this.featureLabels = value;
				this.RaisePropertyChanged(() => this.FeatureLabels);
			}
		}

		public bool ShouldShowDetails
		{
			get
			{
				return this.shouldShowDetails;
			}

			set
			{
				if (this.shouldShowDetails == value)
				{
					return;
				}

				this.shouldShowDetails = value;
				this.RaisePropertyChanged(() => this.ShouldShowDetails);
			}
		}

		public override Task OnNavigatedTo(object parameter)
		{
			// A null parameter leaves every property unchanged and just returns the completed
			// task.
			if (parameter != null)
			{
				PlannedRideStopViewModelArguments parameterArguments;
				// Wrapped arguments also supply the parent entity; plain arguments leave
				// ParentModel as it was.
				if (parameter is DalleVik.Portable.Models.ShowNavigationDrawerArguments navigationDrawerArguments)
				{
					this.ParentModel = navigationDrawerArguments.ParentEntity;
					parameterArguments = navigationDrawerArguments.Parameter as DalleVik.Portable.Models.Parameters.PlannedRideStopViewModelArguments;
					this.RaisePropertyChanged(() => this.ParentModel);
				}
				else
				{
					parameterArguments = parameter as PlannedRideStopViewModelArguments;
				}

				this.SummaryViewType = parameterArguments.SummaryViewType;
				this.ModelType = parameterArguments.GetModelType();
				// Details are switched on for any known model type; Unknown never sets the flag
				// back to false, so it keeps its earlier value, false on a new instance.
				if (this.ModelType != PlannedRideStopViewModelArguments.ModelTypeValue.Unknown)
				{
					this.ShouldShowDetails = true;
				}

				// Order matters: this call sets SelectedStop and Model, and AssignLabels reads
				// both.
				this.AssignPropertiesFromPlannedFeature(parameterArguments);
				this.AssignLabels();
			}

			// All the work above is synchronous, so an already completed task is returned.
			return Task.CompletedTask;
		}

		public override CommandEx NavigateBackCommand => new CommandEx(async () =>
		{
			// The publishes and loading dialog run through the thread helper on a background
			// thread; awaiting it means the command finishes only after back navigation is done.
			await this.threadHelper.InvokeOnBackgroundThread(() => this.NavigateBackToPlannedRide());
		});

		public T GetDetailsDrawerViewModel<T>()
			where T : DrawerViewModelBase
		{
			var viewModelType = typeof(T);
			var model = this.viewModelFactory.CreateViewModel<T>(viewModelType);
			if (model != null)
			{
				// The child receives this drawer's Model, the clone made during navigation, both
				// as its Parameter and as its navigation argument.
				model.Parameter = this.Model;
				model.OnNavigatedToStatus = model.OnNavigatedTo(this.Model);
				// The child's navigation is not awaited: the model is returned at once, and the
				// continuation passes the finished task and the view model type to the shared
				// exception check.
				model.OnNavigatedToStatus.ContinueWith(completed =>
					PageModelBase.OnNavigatedToExceptionCheck(completed, viewModelType)).Forget();
			}

			return model;
		}

		private void AssignPropertiesFromPlannedFeature(DalleVik.Portable.Models.Parameters.PlannedRideStopViewModelArguments parameter)
		{
			this.SelectedStop = parameter.RouteStop;
			// The enum name is matched against nameof of each member, so Unknown or any other
			// value hits no case and Model keeps its previous value.
			switch (this.ModelType.ToString())
			{
				case nameof(PlannedRideStopViewModelArguments.ModelTypeValue.Dealer):
					// The Clone result is stored rather than the argument's own instance; a null
					// model gives null through the null-conditional call.
					this.Model = ((Dealer)parameter.Model)?.Clone();
					break;
				case nameof(PlannedRideStopViewModelArguments.ModelTypeValue.PointOfInterest):
					this.Model = ((PointOfInterest)parameter.Model)?.Clone();
					break;
				case nameof(PlannedRideStopViewModelArguments.ModelTypeValue.Waypoint):
					this.Model = ((Waypoint)parameter.Model)?.Clone();
					break;
				case nameof(PlannedRideStopViewModelArguments.ModelTypeValue.PublicWaypoint):
					this.Model = ((PublicWaypoint)parameter.Model).Clone();
					break;
			}
		}

		private void AssignLabels()
		{
			// If the stop's properties are null, no labels are built and the previous
			// FeatureLabels stay in place.
			var plannedRidePointProperties = (PlannedRideFeatureWaypointProperties)this.SelectedStop.CurrentWaypoint.Properties;
			if (plannedRidePointProperties != null)
			{
				var coordinate = ((PlannedRidePointGeometry)this.SelectedStop.CurrentWaypoint.Geometry).Coordinate;
				// The display coordinates are used only for generated waypoints, where they take
				// the place of a name.
				var coords = coordinate.GetLatLongForDisplay();
				// Example: OriginalType "generated" with FeatureType "Waypoint" gives labels from
				// the properties and the coordinates, with no model attached.
				if (plannedRidePointProperties.OriginalType == "generated" &&
					plannedRidePointProperties.FeatureType == $"{nameof(PlannedRideStopViewModelArguments.ModelTypeValue.Waypoint)}")
				{
					this.FeatureLabels = new PlannedRideWaypointFeatureLabels(null, plannedRidePointProperties, coords);
				}
				else
				{
					// A stop that is not generated and has model type Unknown keeps its existing
					// labels.
					if (this.ModelType != PlannedRideStopViewModelArguments.ModelTypeValue.Unknown)
					{
						// Only a Waypoint model is passed to the labels itself; every other type
						// contributes just its Name.
						if (this.ModelType == PlannedRideStopViewModelArguments.ModelTypeValue.Waypoint)
						{
							// custom default type
							this.FeatureLabels = new PlannedRideWaypointFeatureLabels(
								(Waypoint)this.Model,
								plannedRidePointProperties,
								((ModelBase)this.Model).Name);
						}
						else
						{
							// other types, like Dealer and PointOfInterest
							this.FeatureLabels = new PlannedRideWaypointFeatureLabels(null, plannedRidePointProperties, ((ModelBase)this.Model).Name);
						}
					}
				}
			}
		}

		private void NavigateBackToPlannedRide()
		{
			// Any other parent, including null, does nothing and shows no loading dialog.
			if (this.ParentModel is PlannedRide plannedRide)
			{
				// Loading is shown for both publishes, and the finally block hides it even when
				// publishing throws.
				this.DialogService.ShowLoading();
				try
				{
					// The planned ride is first selected by its GuidKey, and then the map is asked
					// to show the planned ride drawer for it.
					this.eventHub.Publish(new EntitySelectedMessage(plannedRide.GuidKey, nameof(PlannedRide), true));
					this.eventHub.Publish(new ShowMapDrawerMessage(typeof(PlannedRideDrawerViewModel), plannedRide));
				}
				catch (Exception exception)
				{
					// Network exceptions are swallowed silently, others are logged as warnings,
					// and neither is rethrown, so the command itself does not fail.
					if (!exception.IsNetworkException())
					{
						this.Log().Warn(exception, "Failed to retrieve contents of parent model when navigating back to parent planned ride drawer.");
					}
				}
                finally
                {
					this.DialogService.HideLoading();
				}
			}
		}
	}
}
