using System;
using Xamarin.Forms;
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models;
using DalleVik.Portable.Models.GroupRide;

namespace DalleVik.Portable.Connected
{
    /// <summary>
    /// Name, VehicleIcon and VehicleIconColor dereference Vehicle, so it must be non-null.
    /// IsRideTrackingEnabled tolerates a null vehicle.
    /// </summary>
    public class ConnectedVehicleViewModel
    {
        public Vehicle Vehicle { get; protected set; }
        public ConnectedRideRecording ConnectedRideRecording { get; protected set; }
        public GroupRideDeviceWithProfile GroupProfile { get; protected set; }

        public bool IsRideTrackingEnabled => Vehicle?.VehicleSettings?.AutomaticRideTracking == true;

        /// <summary>
        /// Precedence: the ride's VehicleName, then the ride's Name, then Vehicle.Name. Empty
        /// strings count as missing.
        /// </summary>
        public string Name
        {
            get
            {
                var vehicleName = Vehicle.Name;
                if (ConnectedRideRecording != null)
                {
                    if (!string.IsNullOrEmpty(ConnectedRideRecording.VehicleName))
                        vehicleName = ConnectedRideRecording.VehicleName;
                    else if (!string.IsNullOrEmpty(ConnectedRideRecording.Name))
                        vehicleName = ConnectedRideRecording.Name;
                }

                return vehicleName;
            }
        }

        public ColorableImageSource VehicleIcon
        {
            get
            {
                // Preference that device to not depend on connection to bikes and use default icons
                // if callout and drawer are updated to take this and color into account.

                if (ConnectedRideRecording?.DeviceProfileIcon != null)
                    return ConnectedRideRecording.DeviceProfileIcon;

                // Use the recorded class code, brand, or app sku in that order
                // Since the icons are not all colorable, there can be no colorable fallback.
                var icon = Vehicle.ClassCode?.GetDeviceProfileIcon()
                           ?? Vehicle.Brand?.GetDeviceProfileIcon()
                           ?? Vehicle.AppSku.GetDeviceProfileIcon();

                return icon;
            }
        }

        /// <summary>
        /// An attached ride recording always decides the colour, even when ProfileColor is unset.
        /// Without a ride, the group device colour is used, and Vehicle.BrandColor is used last.
        /// </summary>
        public Color VehicleIconColor
        {
            get
            {
                if (ConnectedRideRecording != null)
                {
                    // not every icon will behave as expected, but start here to apply user set colors preferrentially
                    return ConnectedRideRecording.ProfileColor;
                }

                if (GroupProfile != null)
                {
                    // use the preferred device color if specified to override user's personal vehiclel color in profile
                    if (GroupProfile.Device.Color.HasValue)
                        return Color.FromHex(GroupProfile.Device.Color.Value.ToColorString());
                }

                // Use the user's preferred set color (related to brand) 
                return Vehicle.BrandColor;
            }
        }

        /// <summary>
        /// Returns an empty string when there is no ride. Otherwise ActiveLength is shown in the
        /// user's miles or kilometres with one decimal place ("F1").
        /// </summary>
        public string RideDistance
        {
            get
            {
                var rideDistanceString = string.Empty;
                if (ConnectedRideRecording != null)
                    rideDistanceString = UserUnitsConverter.NumberAndUnits(ConnectedRideRecording.ActiveLength, UserUnits.MiKm, "F1");
                return rideDistanceString;
            }
        }

        /// <summary>
        /// The result is whole hours, then leftover minutes, each followed by its lowercased
        /// abbreviation. For example, 2 and 5 give "2 &lt;hours&gt; 5 &lt;minutes&gt;". Without a
        /// ride it returns an empty string.
        /// </summary>
        public string RideDuration
        {
            get
            {
                if (ConnectedRideRecording != null)
                    return $"{ConnectedRideRecording.ActiveTimeTotalHoursOnly} {StringResources.RideHoursAbbreviated.ToLower()} {ConnectedRideRecording.ActiveTimeMinutesOnly} {StringResources.RideMinutesAbbreviated.ToLower()}";
                return "";
            }
        }

        public ConnectedVehicleViewModel(
            Vehicle vehicle,
            ConnectedRideRecording rideRecording = null,
            GroupRideDeviceWithProfile groupProfile = null)
        {
            Vehicle = vehicle;
            ConnectedRideRecording = rideRecording;
            GroupProfile = groupProfile;
        }
    }
}
