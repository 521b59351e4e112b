/*
 * A bindable ignition security summary. Each setter returns early when the new value equals the
 * current one, so change notifications fire only on real changes. IsIgnitionSecurityAvailable has
 * no field of its own and is computed from Status. Clone makes a copy by serializing to JSON and
 * reading it back.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.ConnectedVehicle.RemoteOperations;
using System;

namespace DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity
{
    public class IgnitionSecuritySummary : BindableBase
    {
        private bool _isPasscodeSet;
        private string _status;
        private RemoteOperation _lastRemoteOperation;
        private bool _isLoading;

        public bool IsPasscodeSet
        {
            get { return _isPasscodeSet; }
            set
            {
                if (_isPasscodeSet == value)
                {
                    return;
                }

                _isPasscodeSet = value;
                RaisePropertyChanged(nameof(IsPasscodeSet));
            }
        }

        public string Status
        {
            get { return _status; }
            set
            {
                if (string.Equals(_status, value, StringComparison.Ordinal))
                {
                    return;
                }

                _status = value;
                // IsIgnitionSecurityAvailable is computed from Status, so it is announced here;
                // without this, bound views would keep showing the old availability.
                RaisePropertyChanged(nameof(IsIgnitionSecurityAvailable));
                RaisePropertyChanged(nameof(Status));
            }
        }

        public RemoteOperation LastRemoteOperation
        {
            get { return _lastRemoteOperation; }
            set
            {
                if (Equals(_lastRemoteOperation, value))
                {
                    return;
                }

                _lastRemoteOperation = value;
                RaisePropertyChanged(nameof(LastRemoteOperation));
            }
        }

        public bool IsIgnitionSecurityAvailable
        {
            // Uses an exact, case-sensitive match against three literals; a null Status or any
            // other value gives false.
            get { return string.Equals(Status, "locked") || string.Equals(Status, "unlocked") || string.Equals(Status, "featureDisabled"); }
        }

        [JsonIgnore]
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                if (_isLoading == value)
                {
                    return;
                }

                _isLoading = value;
                RaisePropertyChanged(nameof(IsLoading));
            }
        }

        public IgnitionSecuritySummary Clone()
        {
            // The JSON round trip copies only serialized state. IsLoading is JsonIgnore, so the
            // copy always starts with it false. The get-only IsIgnitionSecurityAvailable is
            // written out but not read back, and is recomputed from the copied Status.
            return JsonConvert.DeserializeObject<IgnitionSecuritySummary>(JsonConvert.SerializeObject(this));
        }
    }
}
