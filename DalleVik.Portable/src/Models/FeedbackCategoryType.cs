/*
 * Feedback categories whose Display attributes give readable names, for example General Map
 * Details.
 */
using System.ComponentModel.DataAnnotations;

namespace DalleVik.Portable.Models
{
    public enum FeedbackCategoryType
    {
        [Display(Name = "General Map Details")]
        GeneralMapDetails,
        [Display(Name = "Other")]
        Other,
        [Display(Name = "Point Of Interest Info")]
        PointOfInterestInfo,
        [Display(Name = "Trail Specific Item")]
        TrailSpecificItem,
        /// <summary>
        /// This display name repeats the member name without spaces.
        /// </summary>
        [Display(Name = "DeleteAccount")]
        DeleteAccount
    }
}
