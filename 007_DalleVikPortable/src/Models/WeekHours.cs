using System;
using System.Collections.Generic;
using System.Linq;
using DalleVik.Portable.Models.DTOs.TrailApi;
using DalleVik.Portable.Models.Dto.V1;

namespace DalleVik.Portable.Models
{
    /// <summary>Opening hours for each day of the week, keyed by three-letter lower-case day codes ("mon").</summary>
    public class WeekHours
    {
        public string[] DayCodes { get; } = { "mon", "tue", "wed", "thu", "fri", "sat", "sun" };

        public bool HasData { get; set; }

        public Dictionary<string, DayHours> HoursByDay { get; set; }

        public bool HasOperatingHours => HoursByDay != null && HoursByDay.Values.Any(d => !string.IsNullOrEmpty(d?.HoursDisplay));

        /// <summary>Gives every day an entry, keeping those already set.</summary>
        public void InitializeHoursByDay()
        {
            HoursByDay = HoursByDay ?? new Dictionary<string, DayHours>();
            foreach (var code in DayCodes)
            {
                if (!HoursByDay.ContainsKey(code))
                {
                    HoursByDay[code] = new DayHours { Day = DayName(code) };
                }
            }
        }

        public void SetAllHoursForDealer(List<DealerDto.Hour> hours)
        {
            HasData = hours != null && hours.Count > 0;
            HoursByDay = new Dictionary<string, DayHours>();
            foreach (var hour in hours ?? new List<DealerDto.Hour>())
            {
                var code = DayCode(hour.Day);
                if (code != null)
                {
                    HoursByDay[code] = new DayHours { Day = DayName(code), Open = hour.Open, Close = hour.Close };
                }
            }

            InitializeHoursByDay();
        }

        public void GetDayHoursForEachDay(HoursOfOperation hours)
        {
            var byDay = new[] { hours.Monday, hours.Tuesday, hours.Wednesday, hours.Thursday, hours.Friday, hours.Saturday, hours.Sunday };
            HoursByDay = HoursByDay ?? new Dictionary<string, DayHours>();
            for (var i = 0; i < DayCodes.Length; i++)
            {
                HoursByDay[DayCodes[i]] = new DayHours { Day = DayName(DayCodes[i]), Open = byDay[i]?.Open, Close = byDay[i]?.Close };
            }
        }

        private string DayCode(string day)
        {
            return string.IsNullOrWhiteSpace(day) || day.Trim().Length < 3 ? null : DayCodes.FirstOrDefault(c => c == day.Trim().Substring(0, 3).ToLowerInvariant());
        }

        private static string DayName(string code)
        {
            return Enum.GetNames(typeof(DayOfWeek)).First(n => n.StartsWith(code, StringComparison.OrdinalIgnoreCase));
        }
    }

    /// <summary>One day's hours; Day is the English day name ("Monday").</summary>
    public class DayHours
    {
        public string Day { get; set; }

        public string Open { get; set; }

        public string Close { get; set; }

        public string HoursDisplay => string.IsNullOrEmpty(Open) && string.IsNullOrEmpty(Close) ? string.Empty : $"{Open} - {Close}";
    }
}
