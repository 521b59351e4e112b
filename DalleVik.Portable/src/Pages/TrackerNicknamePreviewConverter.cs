/*
 * Shortens a nickname to a tracker's length for a one-way preview. A null or non-string value
 * shows as empty text. An 18-character nickname keeps its first 16 characters, and one of 16 or
 * fewer is returned unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DalleVik.Portable.Pages
{
    /// <summary>
    /// The nickname as a tracker shows it: its first 16 characters.
    /// </summary>
    public class TrackerNicknamePreviewConverter : IValueConverter
    {
        private const int TrackerNicknameLength = 16;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var nickname = value as string ?? string.Empty;
            return nickname.Length > TrackerNicknameLength ? nickname.Substring(0, TrackerNicknameLength) : nickname;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A preview cannot be turned back into the full nickname, so only one-way bindings may
            // use this converter.
            throw new NotSupportedException();
        }
    }
}
