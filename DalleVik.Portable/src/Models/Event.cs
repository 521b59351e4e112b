/*
 * Event model built on Collection that carries dates, a link, an address, visibility, type, ride
 * types, images and a total distance. Every settable property follows one pattern: return early
 * when the new value equals the stored one, otherwise store it, set IsChanged and raise a change
 * notification, so assigning the same value neither marks the model dirty nor notifies. AllImages
 * and TotalDistance are computed on each read, so the setters of their sources raise those names
 * too. For synchronization, the images are exposed as child items, and ResetChildSynchronizeables
 * prunes unsynced images before pushing an update through the event service. Clone copies every
 * field through PopulateClone.
 */
using Newtonsoft.Json;
using DalleVik.Portable.Models.Units;
using DalleVik.Portable.Services.Events;
using DalleVik.Portable.Synchronizer2;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DalleVik.Portable.Models
{
    public class Event : Collection, ISynchronizableWithChildren, IShareableModel, ICloneable<Event>
    {
        private DateTime _startDate;
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                // DateTime.Equals compares ticks only, so a value that differs just in Kind counts
                // as unchanged and raises nothing.
                if (DateTime.Equals(_startDate, value))
                {
                    return;
                }

                _startDate = value;
                IsChanged = true;
                OnPropertyChanged(PropertyName.StartDate);
            }
        }

        private DateTime? _endDate;
        public DateTime? EndDate
        {
            get
            {
                return _endDate;
            }
            set
            {
                // Nullable.Equals treats two nulls as equal and compares two set values by value.
                if (Nullable.Equals(EndDate, value))
                {
                    return;
                }

                _endDate = value;
                IsChanged = true;
                OnPropertyChanged(PropertyName.EndDate);
            }
        }

        private string _url;
        public string URL
        {
            get
            {
                return _url;
            }
            set
            {
                // Ordinal comparison, so a change that only alters letter case still counts as a
                // change.
                if (string.Equals(_url, value, StringComparison.Ordinal))
                {
                    return;
                }

                _url = value;
                IsChanged = true;
                OnPropertyChanged(PropertyName.URL);
            }
        }

        private Address _address;
        public Address Address
        {
            get
            {
                return _address;
            }
            set
            {
                // object.Equals uses Address's own Equals when it overrides one, otherwise
                // reference identity.
                if (object.Equals(_address, value))
                {
                    return;
                }

                _address = value;
                IsChanged = true;
                OnPropertyChanged(PropertyName.Address);
            }
        }

        private string _createdByName;
        public string CreatedByName
        {
            get
            {
                return _createdByName;
            }
            set
            {
                if (string.Equals(_createdByName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _createdByName = value;
                IsChanged = true;
                OnPropertyChanged(PropertyName.CreatedByName);
            }
        }

        private EventVisibility _visibility;
        public EventVisibility Visibility
        {
            get
            {
                return _visibility;
            }
            set
            {
                if (_visibility == value)
                {
                    return;
                }

                _visibility = value;
                IsChanged = true;
                OnPropertyChanged(PropertyName.Visibility);
            }
        }

        private EventType _eventType = EventType.Default;
        public EventType EventType
        {
            get
            {
                return _eventType;
            }
            set
            {
                if (_eventType == value)
                {
                    return;
                }

                _eventType = value;
                IsChanged = true;
                OnPropertyChanged(PropertyName.EventType);
            }
        }

        private AppSku[] _rideTypes;
        public AppSku[] RideTypes
        {
            get
            {
                return this._rideTypes;
            }
            set
            {
                // Arrays compare by reference here, so assigning a new array with the same
                // elements still marks the model changed and notifies.
                if (Equals(RideTypes, value))
                {
                    return;
                }

                this._rideTypes = value;
                this.IsChanged = true;
                this.OnPropertyChanged(PropertyName.RideTypes);
            }
        }

        private ImageModel _coverImage;
        public ImageModel CoverImage
        {
            get
            {
                return this._coverImage;
            }
            set
            {
                if (Equals(this._coverImage, value))
                {
                    return;
                }

                this._coverImage = value;
                this.IsChanged = true;
                // AllImages is built from CoverImage, so its listeners are notified before those
                // of CoverImage itself.
                this.OnPropertyChanged(PropertyName.AllImages);
                this.OnPropertyChanged(PropertyName.CoverImage);
            }
        }

        private IEnumerable<ImageModel> _images;
        public IEnumerable<ImageModel> Images
        {
            get
            {
                return this._images;
            }
            set
            {
                // Sequences compare through their own Equals, which for lists is reference
                // identity, so the fresh list assigned in ResetChildSynchronizeables always passes
                // this check.
                if (Equals(Images, value))
                {
                    return;
                }

                this._images = value;
                this.IsChanged = true;
                this.OnPropertyChanged(PropertyName.AllImages);
                this.OnPropertyChanged(PropertyName.Images);
            }
        }

        /// <summary>
        /// Not serialized; each read builds a new list with the cover first, then Images in order,
        /// and returns it empty when both are absent.
        /// </summary>
        [JsonIgnore]
        public IEnumerable<ImageModel> AllImages
        {
            get
            {
                var imageList = new List<ImageModel>();
                if (CoverImage != null)
                {
                    imageList.Add(CoverImage);
                }

                if (Images?.Any() == true)
                {
                    imageList.AddRange(Images);
                }

                return imageList;
            }
        }

        private double? _totalDistanceInMeters;
        public double? TotalDistanceInMeters
        {
            get
            {
                return this._totalDistanceInMeters;
            }
            set
            {
                if (Equals(TotalDistanceInMeters, value))
                {
                    return;
                }

                this._totalDistanceInMeters = value;
                this.IsChanged = true;
                // TotalDistance is derived from this value, so both names are raised.
                this.OnPropertyChanged(PropertyName.TotalDistance);
                this.OnPropertyChanged(PropertyName.TotalDistanceInMeters);
            }
        }

        /// <summary>
        /// Null when no meters value is stored; otherwise the stored meters are wrapped in a
        /// Distance.
        /// </summary>
        public Distance? TotalDistance
        {
            get
            {
                return this.TotalDistanceInMeters == null
                    ? null
                    : Distance.InMeters(this.TotalDistanceInMeters);
            }
        }

        private Guid? _associatedCommunityPostId;
        public Guid? AssociatedCommunityPostId
        {
            get
            {
                return this._associatedCommunityPostId;
            }
            set
            {
                if (Equals(_associatedCommunityPostId, value))
                {
                    return;
                }

                this._associatedCommunityPostId = value;
                this.IsChanged = true;
                this.OnPropertyChanged(PropertyName.AssociatedCommunityPostId);
            }
        }

        /// <summary>
        /// Copies Images into a new list, or starts from an empty one, and appends CoverImage at
        /// the end, so the cover follows the gallery images.
        /// </summary>
        public IEnumerable<ISynchronizable> GetChildSynchronizables()
        {
            var childSynchronizables = Images?.ToList() ?? new List<ImageModel>();

            childSynchronizables.Add(CoverImage);

            return childSynchronizables;
        }

        /// <summary>
        /// Drops images whose HasBeenSynced is false and clears an unsynced cover through the
        /// setters, so IsChanged is set. It then sends the event through the IEventService resolved
        /// from the container, and SynchronizeEvent runs only when UpdateEvent returns a non-null
        /// result. Images is replaced with a new list even when nothing was removed.
        /// </summary>
        public async Task ResetChildSynchronizeables()
        {
            // ToList makes a copy, so RemoveAll below never changes the sequence that Images still
            // holds.
            var imageList = Images?.ToList() ?? new List<ImageModel>();

            imageList.RemoveAll(x => !x.HasBeenSynced);

            Images = imageList;

            if (CoverImage != null && !CoverImage.HasBeenSynced)
                CoverImage = null;

            var service = App.IoCContainer.Resolve<IEventService>();
            if (await service.UpdateEvent(this) != null)
            {
                await service.SynchronizeEvent(Guid);
            }
        }

        /// <summary>
        /// Starts from the base share request and replaces its SharedItems with a single entry that
        /// identifies this event by its Guid.
        /// </summary>
        public ShareRequest ToShareRequest()
        {
            var request = base.ToShareRequest();
            request.SharedItems = new ShareItem[]
            {
                new ShareItem
                {
                    Id = Guid,
                    Type = EntityType.Event
                }
            };

            return request;
        }

        /// <summary>
        /// The new Event is filled by PopulateClone; running the setters on the clone sets
        /// IsChanged for every field that differs from its default.
        /// </summary>
        public Event Clone()
        {
            var clone = new Event();
            this.PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// Address, the cover and each image are copied through their Clone methods, and RideTypes
        /// goes into a new array rather than sharing the reference. Collection's fields are copied
        /// last by the base PopulateClone.
        /// </summary>
        public void PopulateClone(Event clone)
        {
            clone.StartDate = this.StartDate;
            clone.EndDate = this.EndDate;
            clone.URL = this.URL;
            clone.Address = this.Address?.Clone();
            clone.CreatedByName = this.CreatedByName;
            clone.Visibility = this.Visibility;
            clone.EventType = this.EventType;
            clone.RideTypes = (AppSku[])this.RideTypes?.Clone();
            clone.CoverImage = this.CoverImage?.Clone();
            // ToList materializes the clones at once, so later reads of Images never re-run Clone.
            clone.Images = this.Images?.Select(a => a.Clone()).ToList();
            clone.TotalDistanceInMeters = this.TotalDistanceInMeters;
            clone.AssociatedCommunityPostId = this.AssociatedCommunityPostId;
            base.PopulateClone(clone);
        }
    }
}
