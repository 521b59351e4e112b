/*
 * Holds string constants for model field names, each value spelled exactly like its identifier, so
 * Id is "Id" and VehicleId is "VehicleId". Passing a constant instead of a literal means a
 * misspelt name fails to compile rather than failing at run time.
 */
namespace DalleVik.Portable.Models
{
    /// <summary>
    /// With no access modifier the class is internal, so only this assembly can read the constants.
    /// Each const value is copied into the calling code when that code compiles, so changing a
    /// value means rebuilding its callers.
    /// </summary>
    static class FieldTranslations
    {
        public const string AppSku = "AppSku";
        public const string CachePath = "CachePath";
        public const string Description = "Description";
        public const string EngineTime = "EngineTime";
        public const string EquipmentId = "EquipmentId";
        public const string GarageItemName = "GarageItemName";
        public const string HasBeenSynced = "HasBeenSynced";
        public const string Id = "Id";
        public const string ImageAsByteArray = "ImageAsByteArray";
        public const string ImagePath = "ImagePath";
        public const string ImagePathOrientationInDegrees = "ImagePathOrientationInDegrees";
        public const string ImageUrl = "ImageUrl";
        public const string IsDealerGenerated = "IsDealerGenerated";
        public const string LargeImageSource = "LargeImageSource";
        public const string Note = "Note";
        public const string Odometer = "Odometer";
        public const string OriginalHeight = "OriginalHeight";
        public const string OriginalWidth = "OriginalWidth";
        public const string OtherServiceTypeDescription = "OtherServiceTypeDescription";
        public const string ServiceDate = "ServiceDate";
        public const string ServiceDescriptions = "ServiceDescriptions";
        public const string ServiceProvider = "ServiceProvider";
        public const string ServiceProviderTypeId = "ServiceProviderTypeId";
        public const string Services = "Services";
        public const string SmallImageSource = "SmallImageSource";
        public const string ThumbnailPath = "ThumbnailPath";
        public const string ThumbnailUrl = "ThumbnailUrl";
        public const string TimeStamp = "TimeStamp";
        public const string Title = "Title";
        public const string VehicleCategoryId = "VehicleCategoryId";
        public const string VehicleId = "VehicleId";
    }
}
