/*
 * One image in an album, with ids, caption, display order, thumbnail and URL. Each setter returns
 * early on an unchanged value. Otherwise it stores the value, sets IsChanged and calls
 * OnPropertyChanged, so reassigning the same value never marks the image changed.
 */
using System;

namespace DalleVik.Portable.Models
{
    public class VehicleImage : ModelBase
    {
      
        private int _albumId;
        /// <summary>
        /// Integer fields start at zero, so assigning zero to a new image is not a change.
        /// </summary>
        public int AlbumId
        {
            get { return _albumId; }
            set
            {
                if (_albumId == value) return;
                _albumId = value;
                IsChanged = true;
                OnPropertyChanged();
            }
        }
        private string _caption;
        public string Caption
        {
            get { return _caption; }
            set
            {
                // Ordinal comparison is case-sensitive and treats two nulls as equal, so a change
                // of letter case alone counts as a change, while null to null does not. Thumbnail
                // and Url use the same rule.
                if (string.Equals(_caption, value, StringComparison.Ordinal)) return;
                _caption = value;
                IsChanged = true;
                OnPropertyChanged();
            }
        }
        private int _imageId;
        public int ImageId
        {
            get { return _imageId; }
            set
            {
                if (_imageId == value) return;
                _imageId = value;
                IsChanged = true;
                OnPropertyChanged();
            }
        }
        private int _order;
        public int Order
        {
            get { return _order; }
            set
            {
                if (_order == value) return;
                _order = value;
                IsChanged = true;
                OnPropertyChanged();
            }
        }
        private string _thumbnail;
        public string Thumbnail
        {
            get { return _thumbnail; }
            set
            {
                if (string.Equals(_thumbnail, value, StringComparison.Ordinal)) return;
                _thumbnail = value;
                IsChanged = true;
                OnPropertyChanged();
            }
        }
        private string _url;
        public string Url
        {
            get { return _url; }
            set
            {
                if (string.Equals(_url, value, StringComparison.Ordinal)) return;
                _url = value;
                IsChanged = true;
                OnPropertyChanged();
            }
        }
    }
}
