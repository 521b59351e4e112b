/*
 * Holds fixed CMS entry identifiers for the activation pages and their variants, so callers use
 * named constants instead of raw id strings.
 */
namespace DalleVik.Portable.Models.Cms
{
	public class CmsIdConsts
	{
		public const string RideCommandPlusActivationSuccessPageCmsId = "1LJgeNQz4ugEkQPC3qdlit";
		public const string RideCommandPlusActivationPageModelCmsId = "280A5B9VFqWGxj0tsK160q";
		public const string RideCommandPlusActivationFullPageModelCmsId = "14ElCaa9OpV0tRCDznLHoZ";
		public const string RideCommandPlusActivationFullPageModelIgSecCmsId = "6V7Vej6AAa9DWVV3rzSOit";
		public const string RideCommandPlusActivationFullPageModelIndCmsId = "6go5ad2WIOXZZZcnlf9J5I";
		public const string RideCommandPlusActivationFullPageModelCarbideCmsId = "35QF7feERvYDBIWQIwlWpz";
	}
}
