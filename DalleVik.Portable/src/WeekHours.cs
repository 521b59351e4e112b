/*
 * Holds a place's opening hours for one week and renders them as two newline-joined columns, day
 * names and hours. Entries are created on demand: both SetDayHours and the column properties call
 * InitializeHoursByDay first. That way all seven codes exist before any lookup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DalleVik.Portable
{
    public class DayHours
    {
        /// <summary>
        /// The English day name ("Monday"), as DayOfWeek.ToString() gives it.
        /// </summary>
        public string Day { get; set; }

        public string Open { get; set; }

        public string Close { get; set; }

        /// <summary>
        /// A day missing either time shows as "Closed".
        /// </summary>
        public string HoursDisplay => string.IsNullOrEmpty(Open) || string.IsNullOrEmpty(Close) ? "Closed" : $"{Open} - {Close}";
    }

    /// <summary>
    /// Opening hours by day, keyed by the lowercase three-letter day code ("mon" ... "sun").
    /// </summary>
    public partial class WeekHours
    {
        /// <summary>
        /// Fixes the Monday-to-Sunday order of the columns and the set of valid keys.
        /// </summary>
        public string[] DayCodes { get; } = { "mon", "tue", "wed", "thu", "fri", "sat", "sun" };

        public Dictionary<string, DayHours> HoursByDay { get; set; }

        public bool HasData { get; set; }

        /// <summary>
        /// Only Open is checked, so a day with an opening time but no closing time still counts.
        /// </summary>
        public bool HasOperatingHours => HoursByDay != null && HoursByDay.Values.Any(d => !string.IsNullOrEmpty(d.Open));

        public string DayColumn => string.Join("\n", Days().Select(d => d.Day));

        public string HoursColumn => string.Join("\n", Days().Select(d => d.HoursDisplay));

        /// <summary>
        /// Gives every day an entry, so each code can be looked up.
        /// </summary>
        public void InitializeHoursByDay()
        {
            // Keeps an assigned dictionary and any entries already in it, adding only the missing
            // days.
            HoursByDay = HoursByDay ?? new Dictionary<string, DayHours>();
            foreach (var code in DayCodes)
                if (!HoursByDay.ContainsKey(code))
                    HoursByDay[code] = new DayHours { Day = DayName(code) };
        }

        public void SetDayHours(string day, string open, string close)
        {
            InitializeHoursByDay();
            // Matches on the first three letters, so " Tuesday " gives "tue". A shorter input like
            // "Mo" pads to "mo ", matches no code and returns without changes.
            var code = Code(day);
            if (!HoursByDay.ContainsKey(code))
                return;
            HoursByDay[code].Open = open;
            HoursByDay[code].Close = close;
            // Set only when a day actually matched.
            HasData = true;
        }

        IEnumerable<DayHours> Days()
        {
            InitializeHoursByDay();
            // Follows DayCodes order, whatever order the dictionary holds.
            return DayCodes.Select(code => HoursByDay[code]);
        }

        static string Code(string day) => (day ?? string.Empty).Trim().ToLowerInvariant().PadRight(3).Substring(0, 3);

        /// <summary>
        /// Maps a code to its DayOfWeek name by prefix; for example, "thu" gives "Thursday".
        /// </summary>
        static string DayName(string code) => Enum.GetNames(typeof(DayOfWeek)).First(n => n.StartsWith(code, StringComparison.OrdinalIgnoreCase));
    }
}
