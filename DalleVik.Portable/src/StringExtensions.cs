using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DalleVik.Portable.Models;

namespace DalleVik.Portable
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text for a possession claim's failure code: its PoPTerminationErrorText resource, or the unknown-failure text.
        /// </summary>
        public static string GetPoPErrorText(this string failureCode, bool isTermination, string vehicleType)
            => string.Format(StringResources.ResourceManager.GetString("PoPTerminationErrorText" + failureCode) ?? StringResources.PoPTerminationErrorTextUnknownMessage, vehicleType);

        public static Xamarin.Forms.FormattedString ToPrimaryColored(this string text)
            => new Xamarin.Forms.FormattedString { Spans = { new Xamarin.Forms.Span { Text = text, TextColor = ColorPalette.PrimaryAppColor } } };

        public static string FirstCharToUpper(this string value) => string.IsNullOrEmpty(value) ? value : char.ToUpper(value[0]) + value.Substring(1);

        /// <summary>
        /// A VIN has 17 letters and digits, without I, O and Q.
        /// </summary>
        public static bool IsValidVin(this string vin)
        {
            return vin != null && System.Text.RegularExpressions.Regex.IsMatch(vin, "^[A-HJ-NPR-Z0-9]{17}$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// The format with the first ordinal (1, 2, ...) that no existing model's name has taken.
        /// </summary>
        public static string GenerateGenericOrdinalName<T>(string format, IEnumerable<T> existing) where T : ModelBase
        {
            var taken = new HashSet<string>(existing?.Select(m => m.Name).Where(n => n != null) ?? Enumerable.Empty<string>());
            var ordinal = 1;
            while (ordinal <= taken.Count && taken.Contains(string.Format(CultureInfo.CurrentCulture, format, ordinal)))
                ordinal++;
            return string.Format(CultureInfo.CurrentCulture, format, ordinal);
        }

        public static string GetLegalFileName(this string fileName) => FileHelpers.GetLegalFileName(fileName);

        public static string SplitCamelCase(this string text) => text == null ? null : System.Text.RegularExpressions.Regex.Replace(text, "(?<=[a-z0-9])(?=[A-Z])", " ");

        public static string RemoveNonLatinCharacters(this string text)
        {
            return text == null ? null : System.Text.RegularExpressions.Regex.Replace(text, @"[^\u0000-\u024F]", string.Empty);
        }

        public static string SkuCasing(this string oldString)
        {
            var localString = oldString;

            // Only the GEM edition keeps the original casing.
            if(AppConfig.AppSku != AppSku.GEM)
            {
                localString = oldString.ToUpper();
            }

            return localString;
        }

        public static string EnsureLogExtension(this string path)
        {
            var file = path;

            // Case-insensitive check, so "run.LOG" is left as is rather than becoming
            // "run.LOG.log".
            if (!file.ToLower().EndsWith(".log", StringComparison.Ordinal))
            {
                file += ".log";
            }

            return file;
        }


        public static string ToTitleCase(this string text)
        {
            return CultureInfo.CurrentCulture.TextInfo.ToTitleCase(text.ToLower());
        }

        /// <summary>
        /// The number in the text (invariant culture), 0 when there is none.
        /// </summary>
        public static double ToDouble(this string text) => double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0;

        // A health value's units as the user reads them: pressure, temperature, speed and distance
        // follow the user's metric choice, any other unit is shown as sent.
        public static string GetUnits(this string units)
        {
            switch (units.Trim().ToLowerInvariant())
            {
                case "psi": case "kpa": return UserUnitsConverter.Units(UserUnits.PsiKpa);
                case "f": case "c": case "°f": case "°c": case "degf": case "degc": return UserUnitsConverter.Units(UserUnits.oFoC);
                case "mph": case "kph": case "km/h": return UserUnitsConverter.Units(UserUnits.MphKph);
                case "mi": case "km": return UserUnitsConverter.Units(UserUnits.MiKm);
                default: return units;
            }
        }
    }
}
