using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.GroupRide;

namespace DalleVik.Portable.PageModels.GroupRide
{
    /// <inheritdoc cref="ISelectableGroupRideDeviceItemViewModel" />
    public class SelectableGroupRideDeviceItemViewModel : GroupRideDeviceItemViewModel,
        ISelectableGroupRideDeviceItemViewModel
    {
        /// <summary>
        /// Compared with the default List Equals, which checks the reference, so a new list holding
        /// the same entries still raises a change notification.
        /// </summary>
        private bool isSelected;
        private string iconSource;

        /// <summary>
        ///     Gets or sets the list of supported mobile device types.
        /// </summary>
        private List<string> MobileDeviceTypes
        {
            get => mobileDeviceTypes;
            set
            {
                if (Equals(MobileDeviceTypes, value))
                    return;

                mobileDeviceTypes = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Device types that get the phone icon when no stock image URL is usable. Matching is
        /// case-sensitive, the default for List.Contains on strings.
        /// </summary>
        private List<string> mobileDeviceTypes = new List<string>
        {
            "AndroidPhone",
            "AndroidTablet",
            "IPhone",
            "IPad"
        };

        /// <summary>
        /// Items start enabled and change only when IsEnabled is set to false.
        /// </summary>
        private bool isEnabled = true;

        public SelectableGroupRideDeviceItemViewModel(
            Images.IStockImageListViewModel stockImageItemViewModel,
            IGroupRideDeviceProfileItemViewModel groupRideDeviceProfileItemViewModel)
            : base(stockImageItemViewModel, groupRideDeviceProfileItemViewModel)
        {
        }

        /// <inheritdoc cref="ISelectableGroupRideDeviceItemViewModel.IsEnabled" />
        public bool IsEnabled
        {
            get => isEnabled;
            set
            {
                if (isEnabled == value)
                    return;

                isEnabled = value;
                RaisePropertyChanged();
            }
        }

        /// <inheritdoc cref="ISelectableGroupRideDeviceItemViewModel.IsSelected" />
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                if (isSelected == value) return;
                isSelected = value;
                RaisePropertyChanged();
            }
        }

        /// <inheritdoc cref="ISelectableGroupRideDeviceItemViewModel.IconSource" />
        public string IconSource
        {
            get => iconSource;
            set
            {
                // An ordinal comparison means a notification is raised only when the path text
                // itself differs.
                if (string.Equals(iconSource, value, StringComparison.Ordinal))
                    return;

                iconSource = value;
                RaisePropertyChanged();
            }
        }

        /// <inheritdoc cref="ISelectableGroupRideDeviceItemViewModel.SetItem" />
        public override void SetItem(GroupRideDeviceWithProfile item)
        {
            // Runs after the base call so the icon is derived from the item that was just set.
            base.SetItem(item);
            UpdateIconSource();
        }

        /// <summary>
        /// Sets the Icon Source to the stock image or the default type image
        /// </summary>
        protected void UpdateIconSource()
        {
            // Only the first stock image is used. A null list, an empty list or a null URL all
            // fall back to the device-type icon.
            var imageUrl = StockImages?.FirstOrDefault()?.Url;

            // Any string the Uri constructor accepts wins. Otherwise a listed type such as "IPad"
            // gets the phone icon and every other type, null included, gets the location icon.
            if (IsValidUrl(imageUrl))
                IconSource = imageUrl;
            else
                IconSource = MobileDeviceTypes.Contains(DeviceType) ? "IconThisphone.png" : "vinLocation.png";
        }

        /// <summary>
        /// Evaluates whether the desired path is a valid url.
        /// </summary>
        /// <param name="url">The target url</param>
        /// <returns><c>true</c> if the url build from the given string is valid which means it's parsable follows
        /// the  URI rules otherwise <c>false</c></returns>
        protected bool IsValidUrl(string url)
        {
            // A null or empty string returns false without trying to parse it.
            if (!string.IsNullOrEmpty(url))
            {
                try
                {
                    // Any exception from the constructor means false. The parsed value is not
                    // kept.
                    var uri = new Uri(url);

                    return true;
                }
                catch
                {
                }
            }

            return false;
        }
    }
}
