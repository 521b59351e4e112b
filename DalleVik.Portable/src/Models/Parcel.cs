/*
 * Describes a land parcel on a map: its outline points, owner, address, type, description, parcel
 * number and optional size. Each setter skips a value equal to the current one. Otherwise it
 * stores the value, flags the model as changed and raises a property notification, in that order,
 * so observers already see IsChanged set. Strings are compared ordinally, so a change in case
 * alone counts as an edit.
 */
namespace DalleVik.Portable.Models
{
    public class Parcel : ModelWithLocation
    {
        #region private values
        private ObservableCollectionEx<ILatLon> _points;
        private string _owner;
        private string _address;
        private string _type;
        private string _description;
        private string _parcelNumb;
        private double? _size;

        #endregion

        /// <summary>
        /// This assignment goes through the Points setter, so Points is never null after
        /// construction and the new parcel already has IsChanged set to true.
        /// </summary>
        public Parcel()
        {
            Points = new ObservableCollectionEx<ILatLon>();
        }

        public ObservableCollectionEx<ILatLon> Points
        {
            get { return _points; }
            set
            {
                // Adding or removing points inside the current collection does not run this
                // setter, so such edits do not set IsChanged here.
                if (Equals(Points, value)) return;
                _points = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Points));
            }
        }

        public string Owner
        {
            get { return _owner; }
            set
            {
                if (string.Equals(_owner, value, System.StringComparison.Ordinal)) return;
                _owner = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Owner));
            }
        }

        public string Address
        {
            get { return _address; }
            set
            {
                if (string.Equals(_address, value, System.StringComparison.Ordinal)) return;
                _address = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Address));
            }
        }

        public string Type
        {
            get { return _type; }
            set
            {
                if (string.Equals(_type, value, System.StringComparison.Ordinal)) return;
                _type = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Type));
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                if (string.Equals(_description, value, System.StringComparison.Ordinal)) return;
                _description = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Description));
            }
        }

        public string ParcelNumb
        {
            get { return _parcelNumb; }
            set
            {
                if (string.Equals(_parcelNumb, value, System.StringComparison.Ordinal)) return;
                _parcelNumb = value;
                IsChanged = true;
                OnPropertyChanged(nameof(ParcelNumb));
            }
        }

        public double? Size
        {
            get { return _size; }
            set
            {
                // Equals on boxed nullable doubles compares values, so null equals null and 2.5
                // equals 2.5; only a real change in value gets past this check.
                if (Equals(_size, value)) return;
                _size = value;
                IsChanged = true;
                OnPropertyChanged(nameof(Size));
            }
        }

    }
}
