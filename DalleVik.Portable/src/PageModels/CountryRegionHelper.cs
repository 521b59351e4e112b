/*
 * Builds two maps on first use and keeps them for the process. The first maps two-letter ISO
 * country codes to English country names, taken from the platform's specific cultures. The second
 * is a fixed map of region codes to region names for the United States and Canada, keyed by
 * UnitedStatesKey and CanadaKey.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace DalleVik.Portable
{
    /// <summary>
    /// Countries by ISO code (from the platform's region data) and the regions of the two countries the forms ask a region for.
    /// </summary>
    public static class CountryRegionHelper
    {
        public const string UnitedStatesKey = "US";
        /// <summary>
        /// Regions holds only US and CA, so a lookup with this value finds no regions.
        /// </summary>
        public const string UnitedStatesKeyRiderProfile = "USA";
        public const string CanadaKey = "CA";

        /// <summary>
        /// RegionInfo can throw for a culture name, so such cultures become null and are dropped.
        /// Several cultures can share one region, so grouping by code keeps one English name per
        /// code and ToDictionary sees no duplicate key.
        /// </summary>
        public static Dictionary<string, string> Countries { get; } = CultureInfo.GetCultures(CultureTypes.SpecificCultures)
            .Select(c => { try { return new RegionInfo(c.Name); } catch { return null; } })
            .Where(r => r != null && r.TwoLetterISORegionName.Length == 2)
            .GroupBy(r => r.TwoLetterISORegionName).OrderBy(g => g.First().EnglishName)
            .ToDictionary(g => g.Key, g => g.First().EnglishName);

        public static Dictionary<string, Dictionary<string, string>> Regions { get; } = new Dictionary<string, Dictionary<string, string>>
        {
            [UnitedStatesKey] = Parse("AL Alabama|AK Alaska|AZ Arizona|AR Arkansas|CA California|CO Colorado|CT Connecticut|DE Delaware|DC District of Columbia|FL Florida|GA Georgia|HI Hawaii|ID Idaho|IL Illinois|IN Indiana|IA Iowa|KS Kansas|KY Kentucky|LA Louisiana|ME Maine|MD Maryland|MA Massachusetts|MI Michigan|MN Minnesota|MS Mississippi|MO Missouri|MT Montana|NE Nebraska|NV Nevada|NH New Hampshire|NJ New Jersey|NM New Mexico|NY New York|NC North Carolina|ND North Dakota|OH Ohio|OK Oklahoma|OR Oregon|PA Pennsylvania|RI Rhode Island|SC South Carolina|SD South Dakota|TN Tennessee|TX Texas|UT Utah|VT Vermont|VA Virginia|WA Washington|WV West Virginia|WI Wisconsin|WY Wyoming"),
            [CanadaKey] = Parse("AB Alberta|BC British Columbia|MB Manitoba|NB New Brunswick|NL Newfoundland and Labrador|NS Nova Scotia|NT Northwest Territories|NU Nunavut|ON Ontario|PE Prince Edward Island|QC Québec|SK Saskatchewan|YT Yukon"),
        };

        /// <summary>
        /// Each entry is a two-letter code, one space, then the name, so "NY New York" becomes "NY"
        /// mapped to "New York". A repeated code would make ToDictionary throw.
        /// </summary>
        private static Dictionary<string, string> Parse(string regions) => regions.Split('|').ToDictionary(r => r.Substring(0, 2), r => r.Substring(3));
    }
}
