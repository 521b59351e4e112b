/*
 * Fills the week from dealer DTO hour entries through SetDayHours. A null list leaves everything
 * unchanged.
 */
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.Dto.V1;

namespace DalleVik.Portable
{
    public partial class WeekHours
    {
        public void SetAllHoursForDealer(IEnumerable<DealerDto.Hour> hours)
        {
            foreach (var hour in hours ?? Enumerable.Empty<DealerDto.Hour>())
                SetDayHours(hour.Day, hour.Open, hour.Close);
        }
    }
}
