/*
 * WPF binding converter that returns true when the bound value equals the converter parameter and
 * false for null or unequal values; converting back returns null.
 */
using System;
using System.Windows.Data;

namespace taldevo.ui.prtsc
{
    public class CheckedCovert : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value != null && value.Equals(parameter);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
