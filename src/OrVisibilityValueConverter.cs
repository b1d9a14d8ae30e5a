/*
 * Serves as a one-way WPF multi-binding converter that merges several visibilities into one.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace NationalInstruments.SoftFrontPanel.UserInterface
{
    /// <summary>
    /// Visible when any of the bound visibilities is visible, else collapsed.
    /// </summary>
    internal sealed class OrVisibilityValueConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // OfType skips inputs that are not Visibility values, such as unset binding values.
            // Hidden inputs and an empty array both give Collapsed.
            return values.OfType<Visibility>().Any(visibility => visibility == Visibility.Visible) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // Writing back is refused, so only one-way bindings can use this converter.
            throw new NotSupportedException();
        }
    }
}
