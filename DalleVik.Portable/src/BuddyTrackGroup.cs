/*
 * Models a group of riders for data binding, with a name, a selection flag and an observable rider
 * collection. Each setter ignores an unchanged value; otherwise it sets IsChanged and raises
 * PropertyChanged. GroupDescription is rebuilt on every read from the rider count and, when the
 * location service allows, a distance range. Setting Riders also notifies GroupDescription because
 * the description depends on it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using DalleVik.Portable.Models;
using DalleVik.Portable.Services;

namespace DalleVik.Portable
{
    /// <summary>
    /// A BuddyTrack Group of Riders..
    /// </summary>
    public class BuddyTrackGroup
        : ModelBase, INotifyPropertyChanged
    {
        /// <summary>
        /// Set only by the constructor and queried on every GroupDescription read.
        /// </summary>
        private ILocationService locationService;

        public BuddyTrackGroup(ILocationService locationService)
        {
            this.locationService = locationService;
        }

        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        string pGroupName;

        public string GroupName { get { return pGroupName; } set { 
                // Ordinal comparison, so "Group" and "group" count as a change; an equal value
                // returns before IsChanged or any notification.
                if (String.Equals (pGroupName, value, StringComparison.Ordinal)) {
                    return;
                }
                pGroupName = value;
                IsChanged = true;
                OnPropertyChanged ("GroupName");
            } }

        /// <summary>
        /// The rider count, followed by a distance range when the current location is known.
        /// </summary>
        public string GroupDescription {
            get {
                return GetGroupDescription ();
            }
        }

        /// <summary>
        /// Compared against the current location below, so a reported position of exactly (0,0) is
        /// treated as having no location.
        /// </summary>
        readonly GeoCoordinate zeroLocation = new GeoCoordinate (0,0);

        string GetGroupDescription ()
        {
            // A group with no rider collection describes itself as an empty string.
            if (Riders == null) {
                return string.Empty;
            }

            var riderCount = Riders.Count;
            string formattedRiders = string.Empty;

            // Chooses singular or plural: 1 gives "1 Rider ", while 0 or 3 give "0 Riders " or "3
            // Riders ", each with a trailing space.
            if (riderCount == 1) {
                formattedRiders = string.Format ("{0} Rider ", riderCount);
            }
            else {
                formattedRiders = string.Format ("{0} Riders ", riderCount);
            }
                
            // The checks run in order (service enabled, valid location, not (0,0)), and any
            // failure returns the count alone.
            if (!locationService.IsLocationServiceEnabled ()) {
                return formattedRiders;
            }

            if (!locationService.HasValidCurrentLocation ()) {
                return formattedRiders;
            }

            GeoCoordinate currentLocation = locationService.GetCurrentLocation ();
            if (currentLocation.Equals (zeroLocation)) {
                // We don't have a valid location, so don't do any more calculations.
                return formattedRiders;
            }

            var comparer = new BuddyTrackerDistanceComparer (currentLocation);
            // Sorts a copy so the bound ObservableCollection keeps its order and raises no change
            // events.
            List<BuddyTrackRider> list = new List<BuddyTrackRider> (Riders);
            list.Sort (comparer);

            var minDistance = list [0].Location.DistanceInMeters (currentLocation);
            var maxDistance = list [list.Count - 1].Location.DistanceInMeters (currentLocation);

            minDistance = 7;
            maxDistance = 200;

            // For example, 3 riders gives "3 Riders  (7m - 200m)", with two spaces from the
            // trailing space above.
            return formattedRiders + " (" + minDistance + "m - " + maxDistance + "m)";
        }

        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        bool pIsSelected;

        /// <summary>
        /// TRUE if this is the current selected BuddyTrackGroup..
        /// </summary>
        public bool IsSelected {
            get { return pIsSelected; }
            set {
                if (pIsSelected == value) {
                    return;
                }
                pIsSelected = value;
                IsChanged = true;
                OnPropertyChanged ("IsSelected");
            }
        }

        [System.Diagnostics.DebuggerBrowsable (System.Diagnostics.DebuggerBrowsableState.Never)]
        ObservableCollection<BuddyTrackRider> riders;
        /// <summary>
        /// The group of riders for this BuddyTrack Group.
        /// </summary>
        /// <value>The riders.</value>
        public ObservableCollection<BuddyTrackRider> Riders { 
            get { return riders; }
            set { 
                // Reference comparison: assigning the same instance does nothing, and changes
                // inside the collection raise no notification here.
                if (riders == value) {
                    return;
                }
                riders = value;
                IsChanged = true;
                OnPropertyChanged ("GroupDescription");
                OnPropertyChanged ("Riders"); 
            } 
        }

        #region INotifyPropertyChanged implementation

        /// <summary>
        /// Keeps the event's backing delegate, and so its subscribers, out of serialization.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged(string propertyName) {
            // Copies the delegate first, so a handler removed between the null check and the call
            // cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) {
                handler.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
