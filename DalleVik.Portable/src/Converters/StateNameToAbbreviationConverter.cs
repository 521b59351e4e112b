/*
 * Shortens a US state, the District of Columbia or a Canadian province or territory name to its
 * two-letter code. It matches the name case-insensitively against a name list, and a parallel
 * string holds one two-character code per name in the same order. Input that is already two
 * characters, or that matches no name, comes back trimmed but otherwise unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Converters
{
    public class StateNameToAbbreviationConverter : IValueConverter
    {
        /// <summary>
        /// The order of this list must match the code pairs in Abbreviations exactly. Adding,
        /// removing or moving a name means changing the same position there.
        /// </summary>
        private static readonly string[] Names =
        {
            "Alabama", "Alaska", "Arizona", "Arkansas", "California", "Colorado", "Connecticut", "Delaware", "District of Columbia", "Florida",
            "Georgia", "Hawaii", "Idaho", "Illinois", "Indiana", "Iowa", "Kansas", "Kentucky", "Louisiana", "Maine", "Maryland", "Massachusetts",
            "Michigan", "Minnesota", "Mississippi", "Missouri", "Montana", "Nebraska", "Nevada", "New Hampshire", "New Jersey", "New Mexico",
            "New York", "North Carolina", "North Dakota", "Ohio", "Oklahoma", "Oregon", "Pennsylvania", "Rhode Island", "South Carolina",
            "South Dakota", "Tennessee", "Texas", "Utah", "Vermont", "Virginia", "Washington", "West Virginia", "Wisconsin", "Wyoming",
            "Alberta", "British Columbia", "Manitoba", "New Brunswick", "Newfoundland and Labrador", "Nova Scotia", "Ontario",
            "Prince Edward Island", "Quebec", "Saskatchewan", "Northwest Territories", "Nunavut", "Yukon"
        };

        /// <summary>
        /// Two characters per entry of Names, with entry i at offset i * 2.
        /// </summary>
        private const string Abbreviations = "ALAKAZARCACOCTDEDCFLGAHIIDILINIAKSKYLAMEMDMAMIMNMSMOMTNENVNHNJNMNYNCNDOHOKORPARISCSDTNTXUTVTVAWAWVWIWYABBCMBNBNLNSONPEQCSKNTNUYT";

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Trimmed first, so " Ohio " matches "Ohio".
            var state = (value as string)?.Trim();
            // Two-character input is taken to be a code already and returned as is. Null or empty
            // input gives an empty string.
            if (string.IsNullOrEmpty(state) || state.Length == 2)
                return state ?? string.Empty;
            var index = Array.FindIndex(Names, n => string.Equals(n, state, StringComparison.OrdinalIgnoreCase));
            // For example, "alaska" matches at index 1, so the code is read from offset 2 with
            // length 2. Names not in the list come back as typed.
            return index < 0 ? state : Abbreviations.Substring(index * 2, 2);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
