/*
 * String constants whose values repeat their own identifiers, so property names can be written
 * once and used as text.
 */
namespace DalleVik.Portable.Models
{
    /// <summary>
    /// The class is internal, the default for a top-level class, so only this assembly uses these
    /// names. Const values are built into each use at compile time.
    /// </summary>
    static class PropertyName
    {
        public const string Address = "Address";
        public const string AllImages = "AllImages";
        public const string AssociatedCommunityPostId = "AssociatedCommunityPostId";
        public const string CoverImage = "CoverImage";
        public const string CreatedByName = "CreatedByName";
        public const string EndDate = "EndDate";
        public const string EventType = "EventType";
        public const string Images = "Images";
        public const string IsSelected = "IsSelected";
        public const string RideTypes = "RideTypes";
        public const string StartDate = "StartDate";
        public const string TotalDistance = "TotalDistance";
        public const string TotalDistanceInMeters = "TotalDistanceInMeters";
        public const string Type = "Type";
        public const string URL = "URL";
        public const string Visibility = "Visibility";
    }
}
