/*
 * One-way WPF binding converter that shows a bool as a localized status label: the Started
 * resource string for true and the Stopped one for false.
 */
using BodyshopPartner.Properties;
using System;
using System.Windows.Data;

namespace BodyshopPartner.Utils
{
    public class MonitorStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // As with any unboxing cast, a null or non-bool value throws here.
            if ((bool)value)
            {
                return Resources.Label_Status_Started;
            }
            else
            {
                return Resources.Label_Status_Stopped;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException("Two-way binding not supported by MonitorStatusConverter");
        }
    }
}
