/*
 * Turns a bound bool into a brush: true gives dark sea green, false tomato; conversion back is not
 * supported.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace NeocronSuite.Plugins.NeocronIntegration.Converters
{
    public class BoolToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The direct cast requires a boxed bool; null or other types throw.
            if ((bool)value)
                return new SolidColorBrush(Colors.DarkSeaGreen);
            return new SolidColorBrush(Colors.Tomato);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
