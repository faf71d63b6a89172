using System;
using System.Globalization;
using Xamarin.Forms;

namespace JalraTo.Converter
{
    /// <summary>
    /// Turns true into false and false into true, both ways, so an element can show while another
    /// is hidden.
    /// </summary>
    public class BoolInvertorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool flag && flag);
        }
    }
}
