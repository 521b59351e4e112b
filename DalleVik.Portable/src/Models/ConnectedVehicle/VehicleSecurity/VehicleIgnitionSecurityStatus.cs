/*
 * Bindable ignition security state for one vehicle. Setters skip equal values and raise a
 * notification only for their own property. The Status setter also remembers the last On or Off
 * value, which PreviousStatus exposes. Summary, LastRemoteOperation and PreviousStatus are
 * JsonIgnore, so the JSON form carries only VIN and Status, which are also the only members
 * IEquatable compares. NotAvailableFor hands out the shared Empty instance when no VIN is given.
 */
using System;
using Newtonsoft.Json;
using DalleVik.RemoteOperations.Contracts;

namespace DalleVik.Portable.Models.ConnectedVehicle.VehicleSecurity
{
    public class VehicleIgnitionSecurityStatus : BindableBase, IEquatable<VehicleIgnitionSecurityStatus>
    {
        /// <summary>
        /// Every NotAvailableFor call with a null or empty VIN returns this same object, so a
        /// property set on it is seen by all of those callers.
        /// </summary>
        public static VehicleIgnitionSecurityStatus Empty = new VehicleIgnitionSecurityStatus(null);

        private IgnitionSecurityStatus status;
        private IgnitionSecurityStatus previousStatus;
        private string _vIN;
        private IgnitionSecuritySummary _summary;
        private VehicleCommandUpdateContract _lastRemoteOperation;
        
        /// <summary>
        /// Creation of the object for when the Ignition Security Status is not available for the vehicle
        /// </summary>
        /// <param name="vin">Vehicle Identification Number</param>
        public static VehicleIgnitionSecurityStatus NotAvailableFor(string vin)
        {
            // A null or empty VIN yields Empty; any other VIN gets a new instance whose status is
            // NotAvailable.
            if (string.IsNullOrEmpty(vin))
            {
                return Empty;
            }

            return new VehicleIgnitionSecurityStatus(vin);
        }

        public string VIN
        {
            get
            {
                return _vIN;
            }
            set
            {
                if (string.Equals(_vIN, value, StringComparison.Ordinal))
                {
                    return;
                }

                _vIN = value;
                RaisePropertyChanged(nameof(VIN));
            }
        }

        public IgnitionSecurityStatus Status
        {
            get { return status; }
            set
            {
                if (status == value)
                {
                    return;
                }

                // Only On and Off are remembered. Any other value leaves previousStatus alone, so
                // setting On and then NotAvailable keeps PreviousStatus at On while Status is
                // NotAvailable.
                if (value == IgnitionSecurityStatus.Off || value == IgnitionSecurityStatus.On)
                {
                    previousStatus = value;
                }

                status = value;
                RaisePropertyChanged(nameof(Status));
            }
        }

        [JsonIgnore]
        public IgnitionSecuritySummary Summary
        {
            get { return _summary; }
            set
            {
                if (Equals(_summary, value))
                {
                    return;
                }

                _summary = value;
                RaisePropertyChanged(nameof(Summary));
            }
        }

        [JsonIgnore]
        public VehicleCommandUpdateContract LastRemoteOperation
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

        [JsonIgnore]
        public IgnitionSecurityStatus PreviousStatus => previousStatus;

        /// <summary>
        /// Sets both fields directly, so VIN stays null and no notification is raised.
        /// </summary>
        public VehicleIgnitionSecurityStatus()
        {
            status = IgnitionSecurityStatus.NotAvailable;
            previousStatus = IgnitionSecurityStatus.NotAvailable;
        }

        public VehicleIgnitionSecurityStatus(string vin) : this(vin, IgnitionSecurityStatus.NotAvailable, null, null)
        {
        }


        /// <summary>
        /// Assigns through the property setters, so equality checks and notifications run.
        /// previousStatus is set only when the given status is On or Off; otherwise it keeps the
        /// enum's default value, not the NotAvailable that the parameterless constructor sets.
        /// </summary>
        public VehicleIgnitionSecurityStatus(string vin, IgnitionSecurityStatus status, IgnitionSecuritySummary summary, VehicleCommandUpdateContract lastRemoteOperation)
        {
            VIN = vin;
            Status = status;
            Summary = summary;
            LastRemoteOperation = lastRemoteOperation;
        }

        /// <summary>
        /// Strings compared with == are compared ordinally. Summary, LastRemoteOperation and
        /// PreviousStatus do not affect equality, so two objects with the same VIN and Status are
        /// equal even when their summaries differ.
        /// </summary>
        public bool Equals(VehicleIgnitionSecurityStatus other)
        {
            if (other == null)
            {
                return false;
            }
            return VIN == other.VIN &&
                   Status == other.Status;
        }
    }
}
