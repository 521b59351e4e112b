/*
 * Holds one activity feed entry as a change-tracked model that can be synchronized and shared.
 * Every settable property uses the same setter: it compares with the stored value and returns
 * early when they are equal. Otherwise it stores the value, sets IsChanged and raises a
 * property-changed notification under the property's name. ToShareRequest turns the entry's
 * inherited Guid and Name into a share request for a single community item.
 */
using System;
using System.ComponentModel;

using DalleVik.Portable.Services.Share;
using DalleVik.Portable.Synchronizer2;

namespace DalleVik.Portable.Models
{
    public class ActivityFeedItem : ModelBase, ISynchronizable, IShareableModel
    {
		private string _riderId;
		private AppSku _appSku;
		private CommunityContent _communityContent;
		private ActivityLinkedContentObject _content;
		private string _sharedByName;
		private string _description;
		private GeoCoordinate? _coordinate;
        private Bounds _bounds;
		private Guid? _favoritesCollectionId;
		private AppSku? _rideType;

		public ActivityFeedItem()
        { }

        public ActivityFeedItem(Guid guid)
        {
            Guid = guid;
        }

		public string RiderId
		{
			get => _riderId;
			set
			{
				// string.Equals is ordinal and treats two nulls as equal, so assigning null over
				// null neither flags a change nor notifies.
				if (string.Equals(_riderId, value))
				{
					return;
				}
				_riderId = value;
				IsChanged = true;
				NotifyPropertyChanged(nameof(RiderId));
			}
		}

		public AppSku AppSku
		{
			get => _appSku;
			set
			{
				if (_appSku == value)
				{
					return;
				}
				_appSku = value;
				IsChanged = true;
				NotifyPropertyChanged(nameof(AppSku));
			}
		}

		public CommunityContent CommunityContent
		{
			get => _communityContent;
			set
			{
				// Equals(object, object) falls back to the type's own Equals, and CommunityContent
				// shows no override. So only assigning the same instance is skipped, and any new
				// instance, even one with identical data, marks the item changed.
				if (Equals(_communityContent, value))
				{
					return;
				}
				_communityContent = value;
				IsChanged = true;
				NotifyPropertyChanged(nameof(CommunityContent));
			}
		}

		public ActivityLinkedContentObject Content
		{
			get => _content;
			set
			{
				if (Equals(_content, value))
				{
					return;
				}
				_content = value;
				IsChanged = true;
				NotifyPropertyChanged(nameof(Content));
			}
		}

		public string SharedByName
		{
			get => _sharedByName;
			set
			{
				if (string.Equals(_sharedByName, value))
				{
					return;
				}
				_sharedByName = value;
				IsChanged = true;
				NotifyPropertyChanged(nameof(SharedByName));
			}
		}

		public string Description
		{
			get => _description;
			set
			{
				if (string.Equals(_description, value))
				{
					return;
				}
				_description = value;
				IsChanged = true;
				NotifyPropertyChanged(nameof(Description));
			}
		}

		public GeoCoordinate? Coordinate
		{
			get => _coordinate;
			set
			{
				// Nullable.Equals treats two nulls as equal and a null against a coordinate as
				// different, so clearing a set coordinate still raises a change.
				if (Nullable.Equals(Coordinate, value))
				{
					return;
				}
				_coordinate = value;
				IsChanged = true;
				NotifyPropertyChanged(nameof(Coordinate));
			}
		}

		public Bounds Bounds
		{
			get => _bounds;
			set
			{
				if (Equals(_bounds, value))
				{
					return;
				}
				_bounds = value;
				IsChanged = true;
				NotifyPropertyChanged(nameof(Bounds));
			}
		}

		public Guid? FavoritesCollectionId
		{
			get => _favoritesCollectionId;
			set
			{
				// Lifted == on Guid? is true only when both are null or both hold the same Guid.
				if (FavoritesCollectionId == value)
				{
					return;
				}
				_favoritesCollectionId = value;
				IsChanged = true;
				NotifyPropertyChanged(nameof(FavoritesCollectionId));
			}
		}

		public AppSku? RideType
		{
			get => _rideType;
			set
			{
				if (RideType == value)
				{
					return;
				}
				_rideType = value;
				IsChanged = true;
				NotifyPropertyChanged(nameof(RideType));
			}
		}

        public ShareRequest ToShareRequest()
        {
            // Name fills both Title and PublicDisplayTitle. The single shared item carries this
            // entry's Guid typed as a community item, not the linked content's own id or entity
            // type.
            return new ShareRequest
            {
                Channel = ExternalShareService.Channel,
                Campaign = ExternalShareService.Sharingv1,
                Tags = ExternalShareService.StandardTags,
                Title = Name,
                PublicDisplayTitle = Name,
                SharedItems = new[] {
                    new ShareItem
                    {
                        Id = Guid,
                        Type = EntityType.CommunityItem,
                    },
                }
            };
        }
	}
}
