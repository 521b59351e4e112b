/*
 * A geofence model: a list of coordinates plus owner email, sku, area, description, rider id and
 * snapshots. It can be closed into a ring, cloned, measured for map bounds and turned into a share
 * request. Each setter skips equal values; otherwise it sets IsChanged and raises a change
 * notification by name. Strings compare ordinally and lists by Equals. IsValid is derived from
 * Points and is notified whenever Points changes.
 */
namespace DalleVik.Portable.Models
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using DalleVik.Portable.Models.Graphics;
    using DalleVik.Portable.Models.Units;
    using DalleVik.Portable.Services.Share;

    #endregion

    public class Geofence : ModelBase, IShareableModel, IModelWithBounds, IModelWithSnapshot, Synchronizer2.ISynchronizable
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="T:DalleVik.Portable.Models.Geofence" /> class.
        /// </summary>
        public Geofence()
        {
            Points = new List<GeoCoordinate>();
            // A new geofence takes the sku of the running app configuration. PopulateClone later
            // overwrites it on clones.
            AppSku = AppConfig.AppSku;
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the points.
        /// </summary>
        /// <value>The points.</value>
        public List<GeoCoordinate> Points
        {
            get => points;
            set
            {
                // List<T> does not override Equals, so this is a reference check. Assigning a
                // different list with the same contents still counts as a change.
                if (Equals(Points, value))
                {
                    return;
                }

                points = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.IsValid);
                NotifyPropertyChanged(PropertyNames.Points);
            }
        }

        /// <summary>
        /// Needs at least three points to enclose an area; a null list is invalid. A triangle
        /// closed by Close holds four points.
        /// </summary>
        public bool IsValid => Points != null && Points.Count >= 3;

        /// <summary>
        /// Gets the owner's email associated with this geofence
        /// </summary>
        /// <value>The owner email.</value>
        public string OwnerEmail
        {
            get => ownerEmail;
            set
            {
                if (string.Equals(ownerEmail, value, StringComparison.Ordinal))
                {
                    return;
                }
                ownerEmail = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.OwnerEmail);
            }
        }

        public AppSku AppSku
        {
            get => appSku;
            set
            {
                if (appSku == value)
                {
                    return;
                }
                appSku = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.AppSku);
            }
        }

        /// <summary>
        /// Get the area bounds of this geofence
        /// </summary>
        public double? Area
        {
            get => area;
            set
            {
                // Nullable.Equals treats two nulls as equal and a null against any value as
                // different.
                if (Nullable.Equals(Area, value))
                {
                    return;
                }
                area = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.Area);
            }
        }

        public string Description
        {
            get => description;
            set
            {
                if (string.Equals(description, value, StringComparison.Ordinal))
                {
                    return;
                }
                description = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.Description);
            }
        }

        /// <summary>
        /// Identifies if the Geofence is assigned to a specific albeTia user.
        /// </summary>
        public string RiderId
        {
            get => riderId;
            set
            {
                if (string.Equals(riderId, value, StringComparison.Ordinal))
                {
                    return;
                }
                riderId = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.RiderId);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Closes the geofence.
        /// </summary>
        public void Close()
        {
            // A null or empty list has no ring to close.
            if (Points == null || Points.Count < 1)
            {
                return;
            }

            var p1 = Points[0];
            var p2 = Points[Points.Count - 1];
            // The first point is appended only when the last point differs, so repeated calls add
            // at most one point. For example, [A,B,C] becomes [A,B,C,A], and a second call changes
            // nothing. The list is changed in place, so neither IsChanged nor any notification is
            // raised.
            if (p1.Equals(p2) == false)
            {
                Points.Add(p1);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>Geofence.</returns>
        public Geofence Clone()
        {
            // The constructor sets AppSku from AppConfig, and PopulateClone then replaces it with
            // this geofence's sku.
            var clone = new Geofence();
            PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// Populates the clone.
        /// </summary>
        /// <param name="geofence">The geofence.</param>
        public void PopulateClone(Geofence geofence)
        {
            // ToArray followed by ToList gives the clone its own list, so adding or removing
            // points on either object does not affect the other. A null Points list becomes an
            // empty list in the clone.
            var points = Points != null ? Points.ToArray() : new List<GeoCoordinate>().ToArray();

            geofence.Guid               = Guid;
            geofence.OwnerEmail         = OwnerEmail;
            geofence.Points             = points.ToList();
            geofence.CreationDate       = CreationDate;
            geofence.DeletionDate       = DeletionDate;
            geofence.LastModifiedDate   = LastModifiedDate;
            geofence.AutomationId       = AutomationId;
            geofence.AppSku             = AppSku;
            geofence.RiderId            = RiderId;
            geofence.Description        = Description;
            geofence.Area               = Area;
            // Base-class state is copied after the geofence-specific fields.
            base.PopulateClone(geofence);
        }

        /// <summary>
        /// Gets the bounds of this model.
        /// This is used by the LocationMapPage 
        /// and should be the only interface binding
        /// required to display models on the page.
        /// </summary>
        /// <returns>Bounds.</returns>
        public Bounds GetBounds()
        {
            if (Points != null && Points.Any())
            {
                // Each point is cast to ILatLon for Bounds. Callers must handle the null returned
                // when there are no points.
                return new Bounds(Points.ConvertAll(position => (ILatLon)position));
            }
            return null;
        }

        public ShareRequest ToShareRequest()
        {
            // The Name serves as both the title and the public display title. The single shared
            // item is identified by this geofence's Guid and typed as a Geofence.
            var geoFenceShareRequest = new ShareRequest
            {
                Channel = ExternalShareService.Channel,
                Campaign = ExternalShareService.Sharingv1,
                Tags = ExternalShareService.StandardTags,
                Feature = StringResources.SocialShareServiceGeofenceShare,
                Title = Name,
                PublicDisplayTitle = Name,
                SharedItems = new[]
                {
                    new ShareItem
                    {
                        Id = Guid,
                        Type = EntityType.Geofence
                    }
                }
            };

            return geoFenceShareRequest;
        }


        #endregion

        #region Property Backings

        private List<GeoCoordinate> points;
        private string ownerEmail;
        private AppSku appSku;
        private double? area;
        private string description;
        private string riderId;
        private IEnumerable<Snapshot> snapshots;

        #endregion

        public IEnumerable<Snapshot> Snapshots
        {
            get => snapshots;
            set
            {
                // Equals on the sequence compares references, so a new sequence with the same
                // snapshots still raises a change.
                if (Equals(Snapshots, value))
                {
                    return;
                }
                snapshots = value;
                IsChanged = true;
                NotifyPropertyChanged(PropertyNames.Snapshots);
            }
        }
    }
}
