/*
 * Holds a waypoint's editable fields and announces edits to listeners. Each property setter
 * returns early when the new value equals the current one. Otherwise it stores the value, sets
 * IsChanged and raises PropertyChanged with the property's name, so listeners see only real
 * changes. The same object can be turned into a share request, a planned-ride stop feature or a
 * bounding box built from its coordinate.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;

namespace DalleVik.Portable.Models
{
	public class Waypoint : ModelWithLocation, IShareableModel, INotifyPropertyChanged, Synchronizer2.ISynchronizable, Ivi.IIviSynchronizable
	{
		/// <summary>
		/// Shares exactly one item, this waypoint's Guid tagged as EntityType.Waypoint, and uses
		/// Name as both the title and the public title.
		/// </summary>
		public ShareRequest ToShareRequest() => new ShareRequest
		{
			Channel = Services.Share.ExternalShareService.Channel,
			Campaign = Services.Share.ExternalShareService.Sharingv1,
			Tags = Services.Share.ExternalShareService.StandardTags,
			Title = Name,
			PublicDisplayTitle = Name,
			SharedItems = new[] { new ShareItem { Id = Guid, Type = EntityType.Waypoint } }
		};

		public Waypoint()
		{
			// This goes through the private setter, and imageFiles is still null here, so a new
			// Waypoint already has IsChanged set and has raised ImageFile and ImageFiles.
			this.ImageFiles = new List<string>();
		}

		public bool IsSyncedOnBothDevices { get; set; }

		string name;
		public string Name {
			get { return this.name; }
			set {
				if (String.Equals (this.name, value, StringComparison.Ordinal))
					return;
				
				this.name = value;
				this.IsChanged = true;
				this.OnPropertyChanged ("Name");
				// AutomationId follows the name, so setting Name to null yields "btnWaypoint_".
				this.AutomationId = "btnWaypoint_" + value;
			}
		}

		IEnumerable<Snapshot> snapshots;
		public IEnumerable<Snapshot> Snapshots {
			get { return this.snapshots; }
			set {
				// Uses object.Equals, so unless the sequence type overrides Equals, a new instance
				// with the same items still counts as a change.
				if (Equals (this.snapshots, value))
					return;

				this.snapshots = value;
				this.IsChanged = true;
				this.OnPropertyChanged ("Snapshots");
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string description;
		public string Description {
			get { return this.description; }
			set {
				if (String.Equals (this.description, value, StringComparison.Ordinal))
					return;

				this.description = value;
				this.IsChanged = true;
				this.OnPropertyChanged ("Description");
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		AppSku appType;
		public AppSku AppType {
			get { return this.appType; }
			set {
				if (this.appType == value)
					return;

				this.appType = value; 
				this.IsChanged = true;
				this.OnPropertyChanged ("AppType");
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string routeId;
		public string RouteId {
			get { return this.routeId; }
			set {
				if (String.Equals (this.routeId, value, StringComparison.Ordinal))
					return;

				this.routeId = value;
				this.IsChanged = true;
				this.OnPropertyChanged ("RouteId");
			}
		}
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string type;
		public string Type {

			get { return this.type; }
			set { 
				if (String.Equals (this.type, value, StringComparison.Ordinal))
					return;

				this.type = value; 
				this.IsChanged = true;
				this.OnPropertyChanged ("Type");
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		string userId;
		public string UserId {

			get { return this.userId; }
			set { 
				if (String.Equals (this.userId, value, StringComparison.Ordinal))
					return;

				this.userId = value; 
				this.IsChanged = true;
				this.OnPropertyChanged ("UserId");
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		bool isPublic;
		public bool IsPublic {
			get { return this.isPublic; }
			set {
				if (this.isPublic == value)
					return;
				
				this.isPublic = value;
				this.IsChanged = true;
				this.OnPropertyChanged ("IsPublic");
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		WaypointType[] waypointType;
		public WaypointType[] WaypointType {
			get { return this.waypointType; }
			set {
				// Arrays are compared by reference; an array with the same contents raises the
				// event, and editing elements in place raises nothing.
				if (this.waypointType == value)
					return;

				this.waypointType = value;
				this.IsChanged = true;
				this.OnPropertyChanged ("WaypointType");
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		Uri imageUrl;
		public Uri ImageUrl {
			get { return this.imageUrl; }
			set {
				if (this.imageUrl == value)
					return;

				this.imageUrl = value;
				this.IsChanged = true;
				this.OnPropertyChanged ("ImageUrl");
			}
		}

		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		List<string> imageFiles;
		public List<string> ImageFiles {
			get { return this.imageFiles; }
			private set {
				if (this.imageFiles == value)
					return;

				this.imageFiles = value;
				this.IsChanged = true;
				// ImageFile is derived from this list, so both names are raised together. Adding
				// to or removing from the list in place raises neither and leaves IsChanged alone.
				this.OnPropertyChanged ("ImageFile");
				this.OnPropertyChanged ("ImageFiles");
			}
		}
		public string ImageFile {
			// Returns null when the list is empty.
			get { return this.ImageFiles.FirstOrDefault (); }
		}

		/// <summary>
		/// The waypoint as a planned-ride stop; RidePlanningService.LoadModelForStop finds it again by "waypoint".
		/// </summary>
		public static string GetNextDefaultName (IEnumerable<Waypoint> waypoints) => StringExtensions.GenerateGenericOrdinalName ("Waypoint {0}", waypoints);

		/// <summary>
		/// A box whose two corners are the same point.
		/// </summary>
		public Bounds GetBounds () => new Bounds (GeoCoordinate, GeoCoordinate);

		/// <summary>
		/// A shallow copy. The ImageFiles list, the Snapshots sequence, the WaypointType array and
		/// the PropertyChanged subscribers are shared with the original.
		/// </summary>
		public Waypoint Clone () => (Waypoint)MemberwiseClone ();

		public virtual V2.PlannedRideFeature ToPlannedRideFeature()
		{
			// A stop at this coordinate, named Name, keyed by GuidKey, with the kind string
			// "waypoint" and null passed as the second argument.
			return V2.PlannedRideFeatureCollection.CreateStopFeature(GeoCoordinate, null, Name, GuidKey, "waypoint");
		}

		/// <summary>
		/// NonSerialized keeps subscribers out of a serialized waypoint.
		/// </summary>
		[field: NonSerialized] public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged(string propertyName)
		{
			// Copying the handler first means a listener that unsubscribes after the null check
			// cannot cause a null call.
			var handler = this.PropertyChanged;
			if (handler == null) return;

			handler (this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
