/*
 * Date range choices: none, this week, this month, or an explicit from-to range.
 */
namespace DalleVik.Portable.Models
{
    public enum DateType
    {
        None,
        ThisWeek,
        ThisMonth,
        FromTo
    }
}
