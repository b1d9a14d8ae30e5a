using System;
using System.Globalization;
using System.Windows.Data;

namespace NationalInstruments.SoftFrontPanel.UserInterface.Converters
{
    /// <summary>
    /// Converts the text of a link to the <see cref="Uri"/> a hyperlink navigates to.
    /// </summary>
    public sealed class MsoHyperlinkUriConverter : IValueConverter
    {
        /// <summary>
        /// Blank or non-string input gives null. Any other text becomes a relative or absolute Uri,
        /// and text that is not a valid URI makes the Uri constructor throw.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = value as string;
            return string.IsNullOrWhiteSpace(text) ? null : new Uri(text, UriKind.RelativeOrAbsolute);
        }

        /// <summary>
        /// Turns a Uri back into its string form; null stays null.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : value.ToString();
        }
    }
}
