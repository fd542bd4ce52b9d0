using System;
using System.Windows.Data;

/// <summary>
/// For easily converting null values into a visibility state for anonymous elements like icons
/// </summary>

namespace BodyshopPartner.Utils
{
    public class NullVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Null collapses the element so it takes no layout space; any other value, even an empty
        /// string or zero, shows it.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return System.Windows.Visibility.Collapsed;

            return System.Windows.Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Two-way binding not supported by NullVisibilityConverter");
        }
    }
}
