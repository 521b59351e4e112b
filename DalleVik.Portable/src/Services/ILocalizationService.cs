/*
 * Reads and sets the current culture and names the supported format culture code.
 */
using System.Globalization;

namespace DalleVik.Portable.I18n
{
    public interface ILocalizationService
    {
        CultureInfo GetCurrentCultureInfo();

        void SetLocale(CultureInfo ci);

        string SupportedFormatCultureCode { get; }
    }
}
