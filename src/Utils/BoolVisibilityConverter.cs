/*
 * One-way WPF binding converter: true becomes Visible and false becomes Collapsed, so a hidden
 * element takes no layout space.
 */
using System;
using System.Windows.Data;

/// <summary>
/// For easily converting booleans into visibility states for anonymous elements like icons
/// </summary>

namespace BodyshopPartner.Utils
{
    public class BoolVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast needs a bool: a null value throws NullReferenceException and any
            // other type throws InvalidCastException.
            if ((bool)value)
                return System.Windows.Visibility.Visible;

            return System.Windows.Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Two-way binding not supported by BoolVisibilityConverter");
        }
    }
}
