/*
 * Holds the bindable state of one route stop: its waypoint, position number, colour and distance,
 * plus flags for the delete icon, dragging and being a drag target. Each setter stores a value and
 * raises a change notification only when the value differs. Distance and stop number also notify
 * their derived text properties. The constructor routes every argument through these setters, so
 * notifications follow the same rules from the start.
 */
using System.Windows.Input;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Models.V2;
using Xamarin.Forms;

namespace DalleVik.Portable.PageModels
{
    public class RouteStopViewModel : ViewModelBase
    {
        /// <summary>
        /// Supplied by whoever creates the stop; this class only stores it and never executes it.
        /// </summary>
        private ICommand deleteCommand;

        public ICommand DeleteCommand
        {
            get => this.deleteCommand;
            set
            {
                // object.Equals means an equal replacement command or waypoint raises no
                // notification.
                if (object.Equals(this.deleteCommand, value)) return;

                this.deleteCommand = value;
                this.RaisePropertyChanged();
            }
        }

        private PlannedRideFeature currentWaypoint;

        public PlannedRideFeature CurrentWaypoint
        {
            get => this.currentWaypoint;
            set
            {
                if (object.Equals(this.currentWaypoint, value)) return;

                this.currentWaypoint = value;
                this.RaisePropertyChanged();
            }
        }

        private bool showDistanceLabel;

        public bool ShowDistanceLabel
        {
            get => this.showDistanceLabel;
            set
            {
                if (this.showDistanceLabel == value) return;

                this.showDistanceLabel = value;
                this.RaisePropertyChanged();
            }
        }

        private double totalDistanceInMeters;

        public double TotalDistanceInMeters
        {
            get => this.totalDistanceInMeters;

            set
            {
                // Exact double comparison: any change, however small, raises notifications for the
                // meter value and for both derived distance properties.
                if (this.totalDistanceInMeters == value) return;

                this.totalDistanceInMeters = value;
                this.RaisePropertyChanged(nameof(TotalDistance));
                this.RaisePropertyChanged(nameof(TotalDistanceInMiKm));
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Recomputed from the meter value on every read; for example, 1500 becomes a Distance of
        /// 1500 meters for the converter.
        /// </summary>
        public Distance TotalDistance => Distance.InMeters(this.TotalDistanceInMeters);

        /// <summary>
        /// Formats the distance for the MiKm unit option using "F1", which gives one digit after
        /// the decimal point.
        /// </summary>
        public string TotalDistanceInMiKm
            => UserUnitsConverter.NumberAndUnits(this.TotalDistance, UserUnits.MiKm, "F1");

        private int stopNumber;

        public int StopNumber
        {
            get => this.stopNumber;
            set
            {
                if (this.stopNumber == value) return;

                this.stopNumber = value;
                this.RaisePropertyChanged(nameof(StopNumberText));
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Plain ToString in the current culture, so stop 3 shows "3"; StopNumber's setter raises
        /// the notification for it.
        /// </summary>
        public string StopNumberText => this.StopNumber.ToString();

        private Color? stopColor;

        public Color? StopColor
        {
            get => this.stopColor;
            set
            {
                // Null means no colour was given; nullable comparison treats two nulls as equal,
                // so assigning null again raises nothing.
                if (this.stopColor == value) return;

                this.stopColor = value;
                this.RaisePropertyChanged();
            }
        }

        private bool isDeleteIconVisible;

        public bool IsDeleteIconVisible
        {
            get => this.isDeleteIconVisible;
            set
            {
                if (this.isDeleteIconVisible == value) return;

                this.isDeleteIconVisible = value;
                this.RaisePropertyChanged();
            }
        }

        private bool isBeingDragged;

        public bool IsBeingDragged
        {
            get => this.isBeingDragged;
            set
            {
                if (this.isBeingDragged == value) return;

                this.isBeingDragged = value;
                this.RaisePropertyChanged();
            }
        }

        private bool isBeingDraggedOver;

        public bool IsBeingDraggedOver
        {
            get => this.isBeingDraggedOver;
            set
            {
                if (this.isBeingDraggedOver == value) return;

                this.isBeingDraggedOver = value;
                this.RaisePropertyChanged();
            }
        }

        private bool isDragEnabled;

        public bool IsDragEnabled
        {
            get => this.isDragEnabled;
            set
            {
                if (this.isDragEnabled == value) return;

                this.isDragEnabled = value;
                this.RaisePropertyChanged();
            }
        }

        /// <summary>
        /// The defaults describe stop number 1 with zero distance, no waypoint, colour or command,
        /// and both the distance label and the delete icon hidden. The drag flags are not
        /// parameters and start false.
        /// </summary>
        public RouteStopViewModel(
            PlannedRideFeature currentWaypoint = null,
            bool showDistanceLabel = false,
            double distance = 0,
            bool deleteIconVisibility = false,
            int stopNumber = 1,
            Color? stopColor = null,
            ICommand deleteCommand = null)
        {
            CurrentWaypoint = currentWaypoint;
            IsDeleteIconVisible = deleteIconVisibility;
            DeleteCommand = deleteCommand;
            ShowDistanceLabel = showDistanceLabel;
            TotalDistanceInMeters = distance;
            StopColor = stopColor;
            StopNumber = stopNumber;
        }
    }
}
