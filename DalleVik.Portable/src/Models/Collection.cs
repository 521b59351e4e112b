/*
 * Models a named, located collection of items and snapshots that tracks its own changes and can be
 * synchronized, shared, snapshotted and deep-cloned. Setters follow one pattern: return when the
 * new value equals the current one, otherwise store it, set IsChanged and notify. Clone builds a
 * fresh instance and hands it to PopulateClone, which copies this class's values and then calls
 * the base version for inherited state.
 */
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using DalleVik.Portable.Services.Share;

namespace DalleVik.Portable.Models
{
    public class Collection : ModelWithLocation, IShareableModel, ICloneable<Collection>, IModelWithSnapshot, Synchronizer2.ISynchronizable
    {
		private string _description;
		private string _riderId;
		/// <summary>
		/// The field starts at AppConfig.AppSku, so the constructor's assignment through the setter
		/// only flags a change if that value differs from the one read here.
		/// </summary>
		private AppSku _appSku = AppConfig.AppSku;
        private IEnumerable<CollectionItem> _items;
        private IEnumerable<Snapshot> _snaphots;

        public Collection()
        {
            AppSku = AppConfig.AppSku;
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

		public string RiderId
		{
			get => _riderId;
			set
			{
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

        /// <summary>
        /// Not serialized; every collection reports the Collection entity type.
        /// </summary>
        [JsonIgnore] public EntityType EntityType => EntityType.Collection;

        public IEnumerable<CollectionItem> Items
        {
            get => _items;
            set
            {
                // Equals compares list references here, so assigning a new list with the same
                // contents still counts as a change.
                if (Equals(Items, value))
                {
                    return;
                }
                _items = value;
                IsChanged = true;
                NotifyPropertyChanged(nameof(Items));
            }
        }

        public IEnumerable<Snapshot> Snapshots
        {
            get => _snaphots;
            set
            {
                if (Equals(Snapshots, value))
                {
                    return;
                }
                _snaphots = value;
                IsChanged = true;
                NotifyPropertyChanged(nameof(Snapshots));
            }
        }

		public ShareRequest ToShareRequest()
        {
            return new ShareRequest
            {
                Channel = ExternalShareService.Channel,
                Campaign = ExternalShareService.Sharingv1,
                Tags = ExternalShareService.StandardTags,
                Title = Name,
                PublicDisplayTitle = Name,
                SharedItems = new[]
                {
                    new ShareItem
                    {
                        Id = Guid,
                        Type = EntityType.Collection
                    }
                }
            };
        }

        public Collection Clone()
        {
            var clone = new Collection();
            PopulateClone(clone);
            return clone;
        }

        /// <summary>
        /// Assigns through the clone's setters, so the clone gets IsChanged set for each copied
        /// value that differs from a fresh collection's value.
        /// </summary>
        public void PopulateClone(Collection clone)
        {
            clone.Description = Description;
	        clone.RiderId = RiderId;
	        clone.AppSku = AppSku;
            // Item and snapshot clones are made here, once, so edits on them persist across
            // enumerations of the clone's lists. A null list stays null.
            clone.Items = Items?.Select(a => a.Clone()).ToList();
            clone.Snapshots = Snapshots?.Select(s => s.Clone()).ToList();
            // Inherited state is copied last, after this class's own values.
            base.PopulateClone(clone);
        }
    }
}
