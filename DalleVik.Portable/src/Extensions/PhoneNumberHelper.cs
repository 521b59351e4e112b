/*
 * Converts phone numbers between stored digits and display text. The From methods strip
 * non-digits, and the For methods format exactly ten digits, returning any other input unchanged.
 */
using System.Linq;

namespace DalleVik.Portable.Extensions
{
    /// <summary>
    /// Phone numbers are stored as digits (contacts keep a leading '+') and shown as (555) 555-5555.
    /// </summary>
    public static class PhoneNumberHelper
    {
        /// <summary>
        /// Null stays null; for example, "(555) 123-4567" becomes "5551234567".
        /// </summary>
        public static string FormatPhoneNumberFromDisplay(this string number)
            => number == null ? null : new string(number.Where(char.IsDigit).ToArray());

        /// <summary>Ten digits, or eleven with the leading country code 1.</summary>
        public static bool ValidatePhoneNumber(this string number)
        {
            // Null input counts as having no digits, so it is invalid rather than throwing.
            var digits = number.FormatPhoneNumberFromDisplay() ?? "";
            return digits.Length == 10 || digits.Length == 11 && digits[0] == '1';
        }

        public static string FormatPhoneNumberFromContactsDisplay(this string number)
            => number == null ? null : (number.TrimStart().StartsWith("+") ? "+" : "") + number.FormatPhoneNumberFromDisplay();

        public static string FormatPhoneNumberForDisplay(this string number)
        {
            var digits = number.FormatPhoneNumberFromDisplay();
            // Anything that is not exactly ten digits after stripping, including null, is returned
            // exactly as given.
            return digits?.Length == 10 ? $"({digits.Substring(0, 3)}) {digits.Substring(3, 3)}-{digits.Substring(6)}" : number;
        }

        /// <summary>
        /// "+1" followed by ten more characters becomes "+1 " plus the ten-digit format, so
        /// "+15551234567" gives "+1 (555) 123-4567". Any other number goes through the plain
        /// formatter.
        /// </summary>
        public static string FormatPhoneNumberForContactsDisplay(this string number)
            => number != null && number.StartsWith("+1") && number.Length == 12 ? "+1 " + number.Substring(2).FormatPhoneNumberForDisplay() : number.FormatPhoneNumberForDisplay();
    }
}
