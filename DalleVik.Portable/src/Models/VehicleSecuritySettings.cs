/*
 * Holds one vehicle's security settings as change-notifying values, plus two flags computed from
 * LocationAlertState and Status. The string setters compare ordinally, so a change of case alone
 * counts as a change and notifies. The setters for those two properties also raise the flags that
 * read them, and the flags compare ignoring case. Clone copies the settings through a Json.NET
 * round trip.
 */
using DalleVik.Portable.Extensions;
using DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity;
using System;

namespace DalleVik.Portable.Models
{
    public class VehicleSecuritySettings : BindableBase, ICloneable<VehicleSecuritySettings>
    {
        private string _vin;
        public string Vin
        {
            get { return _vin; }
            set
            {
                if (string.Equals(_vin, value, StringComparison.Ordinal))
                    return;

                _vin = value;
                RaisePropertyChanged();
            }
        }
        private string _locationAlertState;
        public string LocationAlertState
        {
            get { return _locationAlertState; }
            set
            {
                if (string.Equals(_locationAlertState, value, StringComparison.Ordinal))
                    return;

                _locationAlertState = value;
                RaisePropertyChanged(nameof(IsLocationAlertsEnabled));
                RaisePropertyChanged(nameof(HasPendingSettingChange));
                RaisePropertyChanged();
            }
        }
        private string _status;
        public string Status
        {
            get { return _status; }
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                    return;

                _status = value;
                RaisePropertyChanged(nameof(HasPendingSettingChange));
                RaisePropertyChanged();
            }
        }
        private bool _bumpAlert;
        public bool BumpAlert
        {
            get { return _bumpAlert; }
            set
            {
                if (_bumpAlert == value)
                    return;

                _bumpAlert = value;
                RaisePropertyChanged();
            }
        }
        private DateTime? _sleepUntil;
        public DateTime? SleepUntil
        {
            get { return _sleepUntil; }
            set
            {
                if (Equals(SleepUntil, value))
                    return;

                _sleepUntil = value;
                RaisePropertyChanged();
            }
        }
        private bool? _hasLocationAlertPermissions;
        public bool? HasLocationAlertPermissions
        {
            get { return _hasLocationAlertPermissions; }
            set
            {
                if (Equals(HasLocationAlertPermissions, value))
                    return;

                _hasLocationAlertPermissions = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// True when LocationAlertState matches VehicleSecurityStateValue.On ignoring case, so a
        /// value with different casing still counts as on.
        /// </summary>
        public bool IsLocationAlertsEnabled => LocationAlertState.IsEqualTo
            (
            VehicleSecurityStateValue.On, StringComparison.InvariantCultureIgnoreCase
            );

        /// <summary>
        /// True while alerts are on but Status is not the success value. It is recomputed on each
        /// read and announced by both of the setters it reads.
        /// </summary>
        public bool HasPendingSettingChange => LocationAlertState.IsEqualTo
            (
                VehicleSecurityStateValue.On, StringComparison.InvariantCultureIgnoreCase
            )
            && !Status.IsEqualTo
            (
               VehicleSecurityStatusValue.Success, StringComparison.InvariantCultureIgnoreCase
            );

        /// <summary>
        /// Builds a separate instance from this object's Json.NET serialization, so only the
        /// properties Json.NET writes and can set carry over. The computed flags recompute from the
        /// copied values.
        /// </summary>
        public VehicleSecuritySettings Clone()
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject<VehicleSecuritySettings>(Newtonsoft.Json.JsonConvert.SerializeObject(this));
        }
    }
}
