/*
 * Lists the keys community items can be sorted by: published date, rating or distance.
 */
namespace DalleVik.Portable.Models.Community.Filters
{
    public enum CommunityItemsSortingEnum
    {
        PublishedDate,
        Rating,
        Distance
    }
}
