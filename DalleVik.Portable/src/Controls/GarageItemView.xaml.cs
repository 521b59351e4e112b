/*
 * Sizes and shows one garage entry, deriving image height, width and offset from the display's
 * dimensions and orientation, and exposing flags for a selection checkmark and an alert indicator.
 * When the binding context changes, it listens to a vehicle's connected data if present, hides the
 * garage button for entries not associated with the app SKU, and raises change notifications for
 * both flags. Later changes to active alerts re-raise only the alert flag.
 */
namespace DalleVik.Portable.Controls {
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using Xamarin.Essentials;
	using Xamarin.Forms;

	using DalleVik.Portable.Extensions;
	using DalleVik.Portable.Models;
	using DalleVik.Portable.Services;

	public partial class GarageItemView : Xamarin.Forms.Grid {
		private bool showDebugInfo;
		
		DeviceInformationServiceBase display = AppIoC.Resolve<DalleVik.Portable.Services.DeviceInformationServiceBase>();
		
		public int GarageImageItemImageHeight
		{
			get
			{
				const int imageMaxHeight = 200;
				// Takes 35% of the larger screen dimension, capped at 200, then halves it on a
				// landscape phone; for example 800 gives 280, capped to 200, then 100 in landscape
				// on a phone.
				var asp = (int)Math.Min(Math.Floor(display.LargerDimension() * 0.35), imageMaxHeight);
				if(IsLandscapeAndPhone()) {
					asp = asp / 2;
				}
				return asp;
			}
		}
		
		public double GarageItemImageTranslationX
		{ 
			// Shifts the image left by 20% of the smaller dimension, so 400 gives -80.
			get { return -display.SmallerDimension() * 0.2; }
		}
		
		public double GarageItemImageWidthRequest
		{
			get
			{				
				const double percentOfWidth = 0.9;
				return display.SmallerDimension() * percentOfWidth;
			}
		}
		
		public LayoutOptions GarageImageItemLayoutOptions
		{
			get
			{
				if(IsLandscapeAndPhone())
					return LayoutOptions.CenterAndExpand;
				return LayoutOptions.StartAndExpand;
			}
		}
		
		
		IGarageService garageService = AppIoC.Resolve<IGarageService>();
		IFeatureService featureService = AppIoC.Resolve<IFeatureService>();

		/// <summary>
		/// Stored upper-cased so that alert types compare without regard to case.
		/// </summary>
		List<string> vehicleSupportedAlerts = new List<string> {
			NotificationTypeEnum.GeofenceBreach.ToString().ToUpper(),
			NotificationTypeEnum.BumpAlert.ToString().ToUpper()
		};
		
		public bool IsIconCheckmarkVisible
		{
			get
			{
				var retVal = false;
				if (BindingContext is IGarageable model)
				{					
					retVal = garageService.SelectedGarageMember?.Guid == model.Guid;
				}
				
				return retVal;
			}
		}

		public bool IsAlertIndicatorVisible
		{
			get
			{
				if (featureService.IsLocationAlertsEnabled() == false) { return false; }

				bool retVal = false;

				if (BindingContext is IGarageable model)
				{
					var id = model.GuidKey;

					if (model is Vehicle vehicle)
					{
						var vin = vehicle.Vin;

						var connectedVehicleData = vehicle.ConnectedVehicleData;

						// A missing data object or alert list yields null, which the comparison
						// with true treats as no alert.
						if (connectedVehicleData?.ActiveAlerts?.Any(a => vehicleSupportedAlerts.Contains(a.NotificationType.ToUpper())) == true)
						{
							retVal = true;
						}
					}
				}
				
				return retVal;
			}
		}
		
		public GarageItemView ()
		{
			InitializeComponent ();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			
			if (BindingContext is IGarageable garageModel)
			{
				if(garageModel is Models.Vehicle v && v.ConnectedVehicleData != null)
				{
					v.ConnectedVehicleData.PropertyChanged += Handle_ConnectedVehicleDataOnPropertyChanged;					
				}
  				
				if (!garageModel.VehicleIsAssociatedWithAppSku)
				{
					ImgButtonGarage.IsVisible = false;
				}
				
				// These computed flags raise no notifications of their own, so bindings would keep
				// stale values without these calls.
				this.OnPropertyChanged(nameof(IsAlertIndicatorVisible));
				this.OnPropertyChanged(nameof(IsIconCheckmarkVisible));
			}
		}
		
		bool IsLandscapeAndPhone() => (DeviceDisplay.MainDisplayInfo.Orientation == DisplayOrientation.Landscape) && (DeviceInfo.Idiom == DeviceIdiom.Phone);

		void Handle_ConnectedVehicleDataOnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName != nameof(ConnectedVehicleData.ActiveAlerts))
			{
				return;
			}
			
			if (sender is ConnectedVehicleData)
			{
				this.OnPropertyChanged(nameof(IsAlertIndicatorVisible));
			}
		}
	}
}
