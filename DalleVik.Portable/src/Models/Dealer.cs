/*
 * Holds one dealer's contact details, address, weekly hours, position and product line names, and
 * answers which apps and vehicle classes the dealer serves. Each setter returns early when the new
 * value equals the stored one; otherwise it stores the value, sets the inherited IsChanged flag
 * and raises a change notification. The product-line queries turn the raw name strings into
 * ProductLine objects through ProductLinesListConverter on every call, then filter on each line's
 * Name or PreferredApp. Clone and ToPlannedRideFeature hand the dealer to other code as a shallow
 * copy or as a map stop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DalleVik.Portable.Models
{
    /// <summary>
    /// Raises its own PropertyChanged event, while the IsChanged flag and the GeoCoordinate
    /// property it overrides come from ModelWithLocation.
    /// </summary>
    public class Dealer : ModelWithLocation, INotifyPropertyChanged
    {
        Address address;
        string email;
        WeekHours hours;
        string id;
        string name;
        string phone;
        Position position;
        ObservableCollection<string> productLines;
        string website;

        public Dealer()
        {
        }

        public Address Address
        {
            get
            {
                return this.address;
            }
            set
            {
                // Object-valued properties compare with ==, so assigning a different object with
                // equal contents still counts as a change unless the type overloads the operator.
                if (this.address == value)
                    return;
                this.address = value;
                this.IsChanged = true;
                OnPropertyChanged(() => Address);
            }
        }

        public string Email
        {
            get
            {
                return this.email;
            }
            set
            {
                // Strings compare ordinally: the check is case-sensitive, and null against null
                // counts as equal, so clearing an email that is already null raises nothing.
                if (string.Equals(this.email, value, StringComparison.Ordinal))
                    return;
                this.email = value;
                this.IsChanged = true;
                OnPropertyChanged(() => Email);
            }
        }

        public WeekHours Hours
        {
            get
            {
                return this.hours;
            }
            set
            {
                if (this.hours == value)
                    return;
                this.hours = value;
                this.IsChanged = true;
                OnPropertyChanged(() => Hours);
            }
        }

        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                if (string.Equals(this.id, value, StringComparison.Ordinal))
                    return;
                this.id = value;
                this.IsChanged = true;
                OnPropertyChanged(() => Id);
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                if (string.Equals(this.name, value, StringComparison.Ordinal))
                    return;
                this.name = value;
                this.IsChanged = true;
                OnPropertyChanged(() => Name);
            }
        }

        public string Phone
        {
            get
            {
                return this.phone;
            }
            set
            {
                if (string.Equals(this.phone, value, StringComparison.Ordinal))
                    return;
                this.phone = value;
                this.IsChanged = true;
                OnPropertyChanged(() => Phone);
            }
        }

        public Position Position
        {
            get
            {
                return this.position;
            }
            set
            {
                if (this.position == value)
                    return;
                this.position = value;
                this.IsChanged = true;
                OnPropertyChanged(() => Position);
            }
        }

        GeoCoordinate geoCoordinate;
        public override GeoCoordinate GeoCoordinate
        {
            get { return this.geoCoordinate; }
            set
            {
                // The overriding property keeps its value in the field declared just above, and a
                // value that Equals the current one leaves IsChanged untouched.
                if (this.geoCoordinate.Equals(value))
                    return;
                this.geoCoordinate = value;
                this.IsChanged = true;
                OnPropertyChanged(() => GeoCoordinate);
            }
        }

        /// <summary>
        /// Rebuilt on every access from a snapshot of ProductLines; a null collection becomes an
        /// empty list, so the queries below return false or an empty string.
        /// </summary>
        IEnumerable<ProductLine> KnownProductLines => ProductLinesListConverter.ConvertProductLinesList(ProductLines?.ToList() ?? new List<string>());

        /// <summary>
        /// True when at least one known line names this app as its preferred app, so a dealer with
        /// no product lines is never relevant.
        /// </summary>
        public bool IsRelevantToSku(AppSku sku) => KnownProductLines.Any(p => p.PreferredApp == sku);

        /// <summary>The display names of the dealer's product lines that the given app prefers, comma separated.</summary>
        public string GetPrettyProductLinesFor(AppSku sku) => string.Join(", ", KnownProductLines.Where(p => p.PreferredApp == sku).Select(p => p.DisplayName));

        /// <summary>No code: every dealer. Else a dealer of that product line or of the app that line prefers.</summary>
        public bool IsRelevantToProductLine(VehicleClassCode? code) =>
            code == null || KnownProductLines.Any(p => p.Name == code.ToString() || p.PreferredApp.ToString() == code.ToString());

        /// <summary>
        /// A null Hours makes the conditional access yield null, and null == true is false, so such
        /// a dealer reports no operating hours.
        /// </summary>
        public bool HasOperatingHours => Hours?.HasOperatingHours == true;

        /// <summary>
        /// MemberwiseClone copies fields only: the clone shares Address, Hours, Position and the
        /// ProductLines collection with the original, and also copies the PropertyChanged delegate,
        /// so it notifies the same subscribers.
        /// </summary>
        public Dealer Clone() => (Dealer)MemberwiseClone();

        public V2.PlannedRideFeature ToPlannedRideFeature() =>
            V2.PlannedRideFeatureCollection.CreateStopFeature(GeoCoordinate, null, Name, Id, V2.PlannedRideFeatureWaypointProperties.DealerType);

        public ObservableCollection<string> ProductLines
        {
            get
            {
                return this.productLines;
            }
            set
            {
                // Compared by reference, so adding or removing names in the existing collection
                // neither sets IsChanged nor raises a notification from here.
                if (this.productLines == value)
                    return;
                this.productLines = value;
                this.IsChanged = true;
                OnPropertyChanged(() => ProductLines);
            }
        }

        public string Website
        {
            get
            {
                return this.website;
            }
            set
            {
                if (string.Equals(this.website, value, StringComparison.Ordinal))
                    return;
                this.website = value;
                this.IsChanged = true;
                OnPropertyChanged(() => Website);
            }
        }

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Applies NonSerialized to the event's backing delegate field, so subscribers are left out
        /// when the dealer is serialized.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null dereference.
            var handler = this.PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
