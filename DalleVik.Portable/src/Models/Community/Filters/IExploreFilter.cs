/*
 * A filter that can be switched on or off and renders itself as query-string parameters and as
 * display text.
 */
using DalleVik.Portable.Extensions;

namespace DalleVik.Portable.Models.Community.Filters
{
    public interface IExploreFilter
    {
        QueryStringCollection GetQueryString();
        string GetDisplayText();
        bool IsEnabled { get; set; }
    }
}
