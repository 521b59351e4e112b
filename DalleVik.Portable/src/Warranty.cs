/*
 * Holds one vehicle's warranty dates, VIN and extended service contract coverage as a
 * change-notifying model. Every property but Vin keeps its value in a private field and raises
 * PropertyChanged with its own name through OnPropertyChanged when a set actually changes it.
 * Setting a value equal to the current one returns early without an event.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace DalleVik.Portable
{
    public class Warranty : INotifyPropertyChanged
    {
        /// <summary>
        /// Hides each backing field from debugger variable windows so only the properties show
        /// there.
        /// </summary>
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        private DateTime purchaseDate;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        private DateTime registrationDate;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        private DateTime expirationDate;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        private DateTime powerTrainWarrantyEndDate;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        private DateTime rensarenStartDate;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        private DateTime rensarenEndDate;
        [DebuggerBrowsable (DebuggerBrowsableState.Never)]
        private string extendServiceContractCoverage;

        public Warranty ()
        {
        }

        /// <summary>
        /// Plain auto-property, so setting Vin raises no PropertyChanged.
        /// </summary>
        public string Vin { get; set; }

        public DateTime PurchaseDate {
            get {
                return purchaseDate;
            }
            set {
                // DateTime equality compares ticks and ignores Kind, so a value with the same
                // ticks but a different Kind counts as unchanged and raises nothing; each date
                // setter works this way.
                if (DateTime.Equals (purchaseDate, value)) {
                    return;
                }
                purchaseDate = value;
                OnPropertyChanged ("PurchaseDate");
            }
        }

        public DateTime RegistrationDate {
            get {
                return registrationDate;
            }
            set {
                if (DateTime.Equals (registrationDate, value)) {
                    return;
                }
                registrationDate = value;
                OnPropertyChanged ("RegistrationDate");
            }
        }

        public DateTime ExpirationDate {
            get {
                return expirationDate;
            }
            set {
                if (DateTime.Equals (expirationDate, value)) {
                    return;
                }
                expirationDate = value;
                OnPropertyChanged ("ExpirationDate");
            }
        }

        public DateTime PowerTrainWarrantyEndDate {
            get {
                return powerTrainWarrantyEndDate;
            }
            set {
                if (DateTime.Equals (powerTrainWarrantyEndDate, value)) {
                    return;
                }
                powerTrainWarrantyEndDate = value;
                OnPropertyChanged ("PowerTrainWarrantyEndDate");
            }
        }

        public DateTime RensarenStartDate {
            get {
                return rensarenStartDate;
            }
            set {
                if (DateTime.Equals (rensarenStartDate, value)) {
                    return;
                }
                rensarenStartDate = value;
                OnPropertyChanged ("RensarenStartDate");
            }
        }

        public DateTime RensarenEndDate {
            get {
                return rensarenEndDate;
            }
            set {
                if (DateTime.Equals (rensarenEndDate, value)) {
                    return;
                }
                rensarenEndDate = value;
                OnPropertyChanged ("RensarenEndDate");
            }
        }

        public string ExtendServiceContractCoverage {
            get {
                return extendServiceContractCoverage;
            }
            set {
                // Ordinal comparison is case-sensitive, so "abc" to "ABC" raises an event, while
                // null to null does not.
                if (string.Equals (extendServiceContractCoverage, value, StringComparison.Ordinal)) {
                    return;
                }
                extendServiceContractCoverage = value;
                OnPropertyChanged ("ExtendServiceContractCoverage");
            }
        }

        /// <summary>
        /// One static instance shared by every caller, with all dates at DateTime.MinValue and a
        /// null coverage string; a set on it is seen by every holder of the reference.
        /// </summary>
        [JsonIgnore]
        public static readonly Warranty NullWarranty = new Warranty ();

        /// <summary>
        /// The field: target puts NonSerialized on the delegate field behind the event, so
        /// serializers that honor it skip the subscribers.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so a subclass can add work on each change, since every notifying setter goes
        /// through here.
        /// </summary>
        public virtual void OnPropertyChanged (string propertyName)
        {
            // Copying the delegate first keeps a handler removed on another thread after the null
            // check from leaving the call on null.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null) {
                propertyChanged (this, new PropertyChangedEventArgs (propertyName));
            }
        }
    }
}
